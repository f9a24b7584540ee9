/*
 * Wraps one SQL Server connection and an optional transaction for a unit of work. Init builds a
 * connection string from the ObbenixDB fields and TzServer.Settings, opens it and, when withTran
 * is set, starts a ReadUncommitted transaction; Done later commits on NoError or rolls back
 * otherwise, then closes and disposes the connection. The helpers log exceptions through
 * TzServer.LogException and report failure as false or null instead of throwing, and Done folds
 * those failures into the returned error code. Init must run before BeginTransaction, which needs
 * an open connection.
 */
using System;
using System.Data.SqlClient;
using JalraRex;
using IxtaVik;

namespace JalraRex
{
    public class TzSQLHelperItem
    {
        public SqlConnection sqlConnection = null;
        public SqlTransaction sqlTransaction = null;
        public ObbenixDB db = new ObbenixDB();
        public bool isLocked = false;
        public bool withTran = true;
        public bool withRollbackWaiting = true;
        public bool licenseCheck = true;
        public bool clearPool = false;
        public string sqlTransactionName = null;
        public TzNetClient TZ_CI;

        /// <summary>
        /// A missing connection counts as fine; otherwise a connection that is not Open is
        /// reopened, and false is returned if that throws.
        /// </summary>
        public bool CheckConnection()
        {
            if (sqlConnection == null)
                return true;
            try
            {
                if (sqlConnection.State != System.Data.ConnectionState.Open)
                    sqlConnection.Open();
            }
            catch (Exception exc)
            {
                TzServer.LogException("CheckConnection", exc, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Close, optional pool clearing, then Dispose; the field is set to null only when all of
        /// them succeed.
        /// </summary>
        public bool CloseConnection()
        {
            if (sqlConnection == null)
                return true;
            try
            {
                if (sqlConnection.State != System.Data.ConnectionState.Closed)
                    sqlConnection.Close();
                // ClearPool discards the pooled connections tied to this connection's string, so
                // later opens create new physical connections.
                if (clearPool)
                    SqlConnection.ClearPool(sqlConnection);
                sqlConnection.Dispose();
                sqlConnection = null;
            }
            catch (Exception exc)
            {
                TzServer.LogException("CloseConnection", exc, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null on failure, which Init maps to BeginTran; the name comes from
        /// sqlTransactionName and may be null.
        /// </summary>
        public SqlTransaction BeginTransaction()
        {
            SqlTransaction tran = null;
            try
            {
                tran = sqlConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted, sqlTransactionName);
            }
            catch (Exception exc)
            {
                TzServer.LogException("BeginTransaction", exc, true);
            }
            return tran;
        }

        public bool RollbackTransaction(TzCommandError err)
        {
            if (sqlTransaction != null)
            {
                try
                {
                    // For ClientGetDataTable the transaction is disposed without an explicit
                    // Rollback.
                    if (err != TzCommandError.ClientGetDataTable)
                        sqlTransaction.Rollback(sqlTransactionName);
                    sqlTransaction.Dispose();
                    sqlTransaction = null;
                }
                catch (Exception exc)
                {
                    TzServer.LogException("RollbackTransaction", exc, true);
                    return false;
                }
            }
            return true;
        }

        public bool CommitTransaction()
        {
            if (sqlTransaction != null)
            {
                try
                {
                    sqlTransaction.Commit();
                    sqlTransaction.Dispose();
                    sqlTransaction = null;
                }
                catch (Exception exc)
                {
                    TzServer.LogException("CommitTransaction", exc, true);
                    return false;
                }
            }
            return true;
        }

        public void RollbackWait()
        {
        }

        /// <summary>
        /// appName falls back to the configured server name when null or empty. Returns ConnectDB
        /// when the connection cannot be opened, with message holding the exception text, and
        /// BeginTran when the transaction cannot start; in that case sqlConnection is already set
        /// and stays open for Done to close.
        /// </summary>
        public TzCommandError Init(out string message, string appName = null)
        {
            if (string.IsNullOrEmpty(appName))
            {
                appName = TzServer.Settings.ServerName;
            }

            TzCommandError err = TzCommandError.NoError;
            message = null;
            SqlConnection cnn = null;

            try
            {
                SqlConnectionStringBuilder sqlCnnStrB = new SqlConnectionStringBuilder();
                sqlCnnStrB.ApplicationName = appName;
                sqlCnnStrB.DataSource = db.Instance;
                sqlCnnStrB.InitialCatalog = db.Database;
                if (db.SSPI)
                {
                    sqlCnnStrB.IntegratedSecurity = true;
                }
                else
                {
                    sqlCnnStrB.UserID = db.Login;
                    sqlCnnStrB.Password = db.Password;
                }
                sqlCnnStrB.MaxPoolSize = TzServer.Settings.SqlMaxPoolSize;
                sqlCnnStrB.ConnectRetryCount = TzServer.Settings.SqlConnectRetryCount;
                sqlCnnStrB.ConnectRetryInterval = TzServer.Settings.SqlConnectRetryInterval;
                sqlCnnStrB.Pooling = TzServer.Settings.SqlPooling;

                cnn = new SqlConnection(sqlCnnStrB.ToString());
                cnn.Open();
            }
            catch (SqlException sqlExc)
            {
                TzServer.LogException("Init", sqlExc, false);
                message = sqlExc.Message;
            }
            catch (Exception exc)
            {
                TzServer.LogException("Init", exc, false);
                message = exc.Message;
            }
            finally
            {
                // A non-null message means an exception came after the connection object was
                // created, so it is disposed and cnn set to null, which leads to ConnectDB below.
                if (cnn != null && message != null)
                {
                    cnn.Dispose();
                    cnn = null;
                }
            }
            if (cnn == null)
            {
                err = TzCommandError.ConnectDB;
                return err;
            }
            sqlConnection = cnn;

            // Init Transaction
            if (withTran)
            {
                SqlTransaction transaction = BeginTransaction();
                if (transaction == null)
                {
                    err = TzCommandError.BeginTran;
                    return err;
                }
                sqlTransaction = transaction;
            }            

            return err;
        }

        /// <summary>
        /// Commits when err is NoError, otherwise rolls back, then closes the connection. The
        /// incoming error is kept: LostConnection and DisconnectDB only replace NoError, and a
        /// failed commit yields Commit.
        /// </summary>
        public TzCommandError Done(TzCommandError err)
        {
            if (sqlConnection != null)
            {
                if (!CheckConnection())
                {
                    // A lost connection turns a success into LostConnection, which then takes the
                    // rollback branch.
                    if (err == TzCommandError.NoError)
                        err = TzCommandError.LostConnection;
                }
                if (sqlTransaction != null)
                {
                    if (err != TzCommandError.NoError)
                    {
                        if (!RollbackTransaction(err))
                        {
                            if (err == TzCommandError.NoError)
                                err = TzCommandError.Rollback;
                        }
                    }
                    else
                    {
                        if (!CommitTransaction())
                            err = TzCommandError.Commit;
                    }
                    // Cleared even when commit or rollback failed, so the transaction is never
                    // reused.
                    sqlTransaction = null;
                }
                if (!CloseConnection())
                {
                    if (err == TzCommandError.NoError)
                        err = TzCommandError.DisconnectDB;
                }
                sqlConnection = null;
            }

            return err;
        }
    }
}
