// Declares namespace SlamCms.Data.Search, which the precompiled display templates import;
// it holds no types of its own.
namespace SlamCms.Data.Search
{
}
