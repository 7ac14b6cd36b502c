using System.Linq;
using SlamCms.Data;
using SlamCmsDemo.Data;
using Xunit;

namespace SlamCms.Tests
{
    [Collection("Database")]
    public class QueryTests
    {
        private readonly DemoDatabase _database;

        public QueryTests(DemoDatabase database)
        {
            _database = database;
        }

        [Fact]
        public void FilterContentTypesReturnsOnlyThoseTypes()
        {
            var faqs = _database.CreateDataContext().CreateQuery().FilterContentTypes<Faq>().Cache(QueryCacheBehavior.Disabled).Get<Faq>().ToList();

            Assert.NotEmpty(faqs);
            Assert.All(faqs, f => Assert.False(string.IsNullOrEmpty(f.Question)));
        }
    }
}
