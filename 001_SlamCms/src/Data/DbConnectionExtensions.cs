/*
 * Opens a closed connection and hands back a handle whose disposal closes it again, so a caller
 * can wrap work in a using block without closing a connection someone else opened. An already open
 * connection yields null, which a using statement accepts; any other state throws.
 */
using System;
using System.Data;
using SlamCms.Common;

namespace SlamCms.Data
{
    public static class DbConnectionExtensions
    {
        public static IDisposable EnsureOpen(this IDbConnection connection)
        {
            Ensure.ArgumentNotNull(connection, "connection");

            switch (connection.State)
            {
                // Null signals there is nothing to close, since the caller did not open it.
                case ConnectionState.Open: return null;
                case ConnectionState.Closed:
                    connection.Open();
                    // If building the closer fails, the connection is closed before rethrowing so
                    // it is not left open.
                    try
                    {
                        return new ConnectionCloser(connection);
                    }
                    catch
                    {
                        try { connection.Close(); }
                        catch { }

                        throw;
                    }
            }

            // Reached for every state other than Open or Closed, such as Connecting or Broken.
            throw new InvalidOperationException("Cannot use EnsureOpen when connection is " + connection.State);
        }

        private class ConnectionCloser : IDisposable
        {
            private IDbConnection _connection;
            public ConnectionCloser(IDbConnection connection)
            {
                _connection = connection;
            }
            public void Dispose()
            {
                // Clearing the field first makes a second Dispose do nothing.
                var c = _connection;
                _connection = null;
                if (c != null)
                {
                    // Close errors are swallowed so disposal itself never throws.
                    try { c.Close(); }
                    catch { }
                }
            }
        }
    }
}
