// Stands in for EntityFramework.SqlServer's SqlProviderServices, the EF6 provider of
// System.Data.SqlClient: SqlProviderServices still writes the T-SQL of each command tree (its
// manifest and SQL generation), and the commands made here run that T-SQL on the stand-in.
// Registered for "System.Data.SqlClient" (config section entityFramework/providers, or
// Register()), it also hands EF the stand-in's factory for that name.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.SqlServer;

namespace SlamCms.Stubs.SqlServer
{
	public sealed class SqlServerProviderServices : DbProviderServices, IProviderInvariantName
	{
		public const string SqlClientInvariantName = "System.Data.SqlClient";

		public static readonly SqlServerProviderServices Instance = new SqlServerProviderServices();

		private SqlServerProviderServices()
		{
			AddDependencyResolver(new SingletonDependencyResolver<DbProviderServices>(this, SqlClientInvariantName));
			AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SqlServerProviderFactory.Instance, SqlClientInvariantName));
			AddDependencyResolver(new SingletonDependencyResolver<IProviderInvariantName>(this, SqlServerProviderFactory.Instance));
		}

		/// <summary>
		/// The invariant name EF finds for the stand-in's factory.
		/// </summary>
		string IProviderInvariantName.Name
		{
			get { return SqlClientInvariantName; }
		}

		/// <summary>
		/// For hosts without the entityFramework config section: call before EF first runs.
		/// </summary>
		public static void Register()
		{
			DbConfiguration.Loaded += (sender, e) => e.AddDependencyResolver(Instance, true);
		}

		protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
		{
			return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
		}

		protected override string GetDbProviderManifestToken(DbConnection connection)
		{
			return "2008";
		}

		protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
		{
			return new CommandDefinition(SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand());
		}

		/// <summary>
		/// Makes a fresh stand-in command from the SqlCommand that SqlProviderServices wrote.
		/// </summary>
		private sealed class CommandDefinition : DbCommandDefinition
		{
			private readonly DbCommand _prototype;

			public CommandDefinition(DbCommand prototype)
			{
				_prototype = prototype;
			}

			public override DbCommand CreateCommand()
			{
				var command = new SqlServerCommand { CommandText = _prototype.CommandText };
				foreach (DbParameter parameter in _prototype.Parameters)
					command.Parameters.Add(new SqlServerParameter(parameter.ParameterName, parameter.Value) { DbType = parameter.DbType, Direction = parameter.Direction });
				return command;
			}
		}
	}
}
