/*
 * Persists User rows in a SQLite table named "users". The constructor gives the inherited
 * repository a reader-to-User mapper and an INSERT builder that use the same column order. Four
 * update methods each change one column for a given id inside their own transaction. An id that
 * matches no row updates nothing, raises no error and still commits.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Domain;
using MiteRix.Core.Repositories.Contracts;

namespace MiteRix.Core.Repositories
{
    /// <summary>
    /// Rows are mapped by position: id, session_id, token, sytarex_id, expires_at. ExpiresAt is
    /// read as a 64-bit integer, so that column must hold numbers.
    /// </summary>
    public class SQLiteUsersRepository : SQLiteBaseRepository<User>, IUserRepository
    {

        public SQLiteUsersRepository(IConfiguration configuration, ILogger<SQLiteUsersRepository> logger) : base(configuration, logger, "users")
        {
            // Mapping delegates inherited from the base repository, matched to the column order in
            // the INSERT below.
            dbToItem = _mapReaderToUser;
            itemToCommand = _mapUserToCommand;
        }


        private void _mapUserToCommand(User user, SqliteCommand command)
        {
            command.CommandText = @"INSERT INTO " + TABLE + @" (id, session_id, token, sytarex_id, expires_at) 
                            VALUES($id, $session_id, $token, $sytarex_id, $expires_at)";

            command.Parameters.AddWithValue("$id", user.Id);
            command.Parameters.AddWithValue("$session_id", user.SessionId);
            command.Parameters.AddWithValue("$token", user.Token);
            command.Parameters.AddWithValue("$sytarex_id", user.SytarexUserId);
            // ExpiresAt is bound as its own value; the reader expects a 64-bit integer in this
            // column.
            command.Parameters.AddWithValue("$expires_at", user.ExpiresAt);
        }

        private User _mapReaderToUser(SqliteDataReader reader)
        {
            return new User
            {
                Id = reader.GetString(0),
                SessionId = reader.GetString(1),
                Token = reader.GetString(2),
                SytarexUserId = reader.GetString(3),
                ExpiresAt = reader.GetInt64(4)
            };
        }
        /// <summary>
        /// A null sessionId is stored as an empty string, not as NULL.
        /// </summary>
        public void UpdateUserSessionId(string userId, string sessionId)
        {
            // Do not log raw session id — log presence only
            _logger.LogDebug("Updating session for user {UserId} (hasSession={HasSession})", userId, !string.IsNullOrEmpty(sessionId));

            using SqliteTransaction transaction = _sqliteConn.BeginTransaction();

            SqliteCommand command = _sqliteConn.CreateCommand();

            command.CommandText = "UPDATE " + TABLE + " SET session_id=$sessionId WHERE id=$userId";
            command.Parameters.AddWithValue("$sessionId", sessionId ?? string.Empty);
            command.Parameters.AddWithValue("$userId", userId);

            // The row count is logged, and 0 means no user has that id.
            int result = command.ExecuteNonQuery();
            _logger.LogDebug("Updated session for user {UserId}, rows={Rows}", userId, result);

            transaction.Commit();
        }

        public void UpdateUserToken(string userId, string token)
        {
            // As with sessions, only whether a token is present is logged.
            _logger.LogDebug("Updating auth token for user {UserId} (hasToken={HasToken})", userId, !string.IsNullOrEmpty(token));

            using SqliteTransaction transaction = _sqliteConn.BeginTransaction();

            SqliteCommand command = _sqliteConn.CreateCommand();

            command.CommandText = "UPDATE " + TABLE + " SET token=$token WHERE id=$userId";
            // A null token is written as an empty string.
            command.Parameters.AddWithValue("$token", token ?? string.Empty);
            command.Parameters.AddWithValue("$userId", userId);

            int result = command.ExecuteNonQuery();
            _logger.LogDebug("Updated auth token for user {UserId}, rows={Rows}", userId, result);

            transaction.Commit();
        }

        public void UpdateUserSytarexId(string userId, string sytarexId)
        {
            // Unlike the session and token methods, this one logs the id value itself.
            _logger.LogInformation("Updating user " + userId + " with sytarexId " + sytarexId);
            using SqliteTransaction transaction = _sqliteConn.BeginTransaction();

            SqliteCommand command = _sqliteConn.CreateCommand();
            command.CommandText = $"UPDATE {TABLE} SET sytarex_id=$sytarexId WHERE id=$userId";
            command.Parameters.AddWithValue("$sytarexId", sytarexId ?? string.Empty);
            // A null userId becomes an empty string, so the update matches only rows whose id is
            // empty.
            command.Parameters.AddWithValue("$userId", userId ?? string.Empty);
            _logger.LogInformation("Updated command " + command.CommandText);

            int result = command.ExecuteNonQuery();
            _logger.LogInformation($"Updated with result {result}");

            transaction.Commit();
        }

        public void UpdateUserExpiresAt(string userId, long expiresAt)
        {
            _logger.LogInformation($"Updating user {userId} with expires at {expiresAt}");
            using SqliteTransaction transaction = _sqliteConn.BeginTransaction();

            SqliteCommand command = _sqliteConn.CreateCommand();
            command.CommandText = $"UPDATE {TABLE} SET expires_at=$expiresAt WHERE id=$userId";
            // Bound as a long, consistent with the GetInt64 read in the mapper.
            command.Parameters.AddWithValue("$expiresAt", expiresAt);
            command.Parameters.AddWithValue("$userId", userId ?? string.Empty);
            _logger.LogInformation("Updated command " + command.CommandText);

            // Returns the number of rows changed; the transaction commits even when that number is
            // 0.
            int result = command.ExecuteNonQuery();
            _logger.LogInformation($"Updated with result {result}");

            transaction.Commit();
        }
    }

}
