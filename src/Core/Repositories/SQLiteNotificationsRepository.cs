/*
 * Persists Notification records in a SQLite table named "notifications". Enums are stored as their
 * member names and dates as text. The constructor hands the inherited repository two delegates:
 * one maps a result row to a Notification by column position, and one fills an INSERT command.
 * Querying by recipient and optional status reuses the same row mapper. Status updates run inside
 * a transaction and also refresh the modification date.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MiteRix.Core.Domain;
using MiteRix.Core.Repositories.Contracts;

namespace MiteRix.Core.Repositories
{
    public class SQLiteNotificationsRepository : SQLiteBaseRepository<Notification>, INotificationRepository
    {
        public SQLiteNotificationsRepository(IConfiguration configuration, ILogger<SQLiteNotificationsRepository> logger) : base(configuration, logger, "notifications")
        {
            // Both delegates assume the column order id, status, message_type, recipient, sender,
            // body, created_date, last_modified_date.
            dbToItem = _mapReaderToNotifcation;
            itemToCommand = _mapNotificationToCommand;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and throws when the stored text is not a member name of the
        /// target enum. For example, "Unread" parses only if NotificationStatus has a member with
        /// exactly that name.
        /// </summary>
        private Notification _mapReaderToNotifcation(SqliteDataReader reader)
        {
            return new Notification
            {
                Id = reader.GetString(0),
                Status = (NotificationStatus)Enum.Parse(typeof(NotificationStatus), reader.GetString(1)),
                MessageType = (NotificationMessageType)Enum.Parse(typeof(NotificationMessageType), reader.GetString(2)),
                Recipient = (NotificationPartyType)Enum.Parse(typeof(NotificationPartyType), reader.GetString(3)),
                Sender = (NotificationPartyType)Enum.Parse(typeof(NotificationPartyType), reader.GetString(4)),
                Body = reader.GetString(5),
                CreatedDate = DateTime.Parse(reader.GetString(6)),
                LastModifiedDate = DateTime.Parse(reader.GetString(7))
            };
        }
        private void _mapNotificationToCommand(Notification notification, SqliteCommand command)
        {
            command.CommandText = @"INSERT INTO " + TABLE +
                @" (id, status, message_type, recipient, sender, body, created_date, last_modified_date) 
                            VALUES($id, $status, $message_type, $recipient, $sender, $body, $created_date, $last_modified_date)";

            command.Parameters.AddWithValue("$id", notification.Id);
            // Enums are written with ToString, giving the member name that the reader parses back.
            command.Parameters.AddWithValue("$status", notification.Status.ToString());
            command.Parameters.AddWithValue("$message_type", notification.MessageType.ToString());
            command.Parameters.AddWithValue("$recipient", notification.Recipient.ToString());
            command.Parameters.AddWithValue("$sender", notification.Sender.ToString());
            command.Parameters.AddWithValue("$body", notification.Body);
            // DateTime values are bound directly and later read as strings parsed with
            // DateTime.Parse, so the stored text must parse in the reading culture.
            command.Parameters.AddWithValue("$created_date", notification.CreatedDate);
            command.Parameters.AddWithValue("$last_modified_date", notification.LastModifiedDate);
        }

        public IList<Notification> GetNotificationsByRecipient(NotificationPartyType recipientType, NotificationStatus? status = null)
        {
            IList<Notification> notifications = new List<Notification>();

            // SELECT * relies on the table's own column order matching the positional mapper.
            SqliteCommand command = _sqliteConn.CreateCommand();

            // Always include recipient as dynamic filter
            command.CommandText = "SELECT * FROM " + TABLE + " WHERE recipient = $recipientType";
            command.Parameters.AddWithValue("$recipientType", recipientType.ToString());

            // Conditionally include status filter if provided
            if (status != null)
            {
                command.CommandText += " AND status = $status";
                // On a nullable enum that holds a value, ToString yields the member name, matching
                // the stored text.
                command.Parameters.AddWithValue("$status", status.ToString());
            }

            using SqliteDataReader? reader = command.ExecuteReader();
            while (reader.Read())
            {
                Notification notification = _mapReaderToNotifcation(reader);
                notifications.Add(notification);
            }

            _logger.LogDebug("Found {Count} notifications for recipient {RecipientType} status {Status}", notifications.Count, recipientType, status);
            return notifications;
        }

        public void UpdateStatus(string id, NotificationStatus status)
        {
            using SqliteTransaction transaction = _sqliteConn.BeginTransaction();

            SqliteCommand command = _sqliteConn.CreateCommand();

            command.CommandText = "UPDATE " + TABLE + " SET status=$status, last_modified_date=$date WHERE id=$id";
            command.Parameters.AddWithValue("$status", status.ToString());
            // The modification date is local time from DateTime.Now.
            command.Parameters.AddWithValue("$date", DateTime.Now);
            command.Parameters.AddWithValue("$id", id);

            // Returns 0 when no row has this id. No error is raised and the transaction still
            // commits.
            int result = command.ExecuteNonQuery();
            _logger.LogDebug("Updated notification {NotificationId} to {Status}, rows={Rows}", id, status, result);

            transaction.Commit();
        }
    }
}
