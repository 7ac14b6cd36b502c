namespace SlamCms.Data
{
    /// <summary>
    /// Options passed to SlamCmsContext.CreateQuery. It carries no settings: the query is set up
    /// through the QueryBuilder methods.
    /// </summary>
    public class QueryBuilderOptions
    {
    }
}
