using System.Data;
using SlamCms.Common;

namespace SlamCms.Data
{
    /// <summary>
    /// Gives the repositories their connection: a new, closed connection to the content database,
    /// found the same way Database finds it.
    /// </summary>
    public class DefaultDbConnectionResolver
    {
        private readonly SlamCmsConfiguration _configuration;

        public DefaultDbConnectionResolver() : this(SlamCmsConfiguration.Instance)
        {
        }

        public DefaultDbConnectionResolver(SlamCmsConfiguration configuration)
        {
            _configuration = configuration;
        }

        public IDbConnection GetConnection()
        {
            return Database.CreateConnection(_configuration);
        }
    }
}
