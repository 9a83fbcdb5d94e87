/*
 * Generic repository over one SQLite table. The constructor reads the database path from
 * configuration, opens a single connection and runs the schema script, and that connection serves
 * every later call until Close disposes it. Subclasses supply the table name and two delegates:
 * dbToItem turns a reader row into a T, and itemToCommand fills a command that writes one item.
 * Clear, Delete and Save each run one command inside a transaction they commit; GetById and List
 * read without one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using MiteRix.Core.Repositories.Contracts;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace MiteRix.Core.Repositories;

public class SQLiteBaseRepository<T> : IBaseRepository<T>
{
    protected ILogger _logger;
    protected string _dbFilePath;

    protected SqliteConnection _sqliteConn;
    /// <summary>
    /// This class never assigns it; a subclass must set it before GetById or List run.
    /// </summary>
    protected Func<SqliteDataReader, T> dbToItem;
    /// <summary>
    /// Must set the command's SQL text and parameters; Save runs whatever it produces.
    /// </summary>
    protected Action<T, SqliteCommand> itemToCommand;

    /// <summary>
    /// Put into SQL text directly, not as a parameter, because SQLite can't bind table names.
    /// </summary>
    protected string TABLE = "";

    public SQLiteBaseRepository(IConfiguration configuration, ILogger<SQLiteBaseRepository<T>> logger, string tableName)
    {
        TABLE = tableName;
        _logger = logger;

        _logger.LogInformation("Creating SQLiteRepository " + TABLE);

        // The same key as ConfigValueNames.DBLocation; if the key is missing the path is null.
        _dbFilePath = configuration.GetValue<string>("dBLocation");
        _logger.LogInformation("DbFilePath " + _dbFilePath);

        // SetUp runs from the constructor, so building a repository opens the file and applies the
        // schema.
        SetUp();
    }

    public void Clear()
    {
        _logger.LogInformation("Clearing all " + TABLE);

        using (var transaction = _sqliteConn.BeginTransaction())
        {
            // The command is created after BeginTransaction, so it joins the open transaction on
            // this connection.
            SqliteCommand command = _sqliteConn.CreateCommand();
            command.CommandText = "DELETE FROM " + TABLE;

            _logger.LogInformation("Sending command " + command.CommandText);

            // Returns the number of rows removed, which is only logged; Clear itself returns
            // nothing.
            var clearResult = command.ExecuteNonQuery();
            _logger.LogInformation($"Cleared with result {clearResult}");

            transaction.Commit();
        }

    }

    public void Close()
    {
        _logger.LogInformation("Closing db " + _dbFilePath + " TABLE " + TABLE);

        _sqliteConn.Close();
        _sqliteConn.Dispose();
    }

    public void Delete(string id)
    {
        _logger.LogInformation("Deleteing " + TABLE + " w ID " + id);

        using (var transaction = _sqliteConn.BeginTransaction())
        {
            SqliteCommand command = _sqliteConn.CreateCommand();
            command.CommandText = $"DELETE FROM {TABLE} where id=$id";
            // A null id is bound as an empty string, so the delete matches only rows whose id is
            // empty.
            command.Parameters.AddWithValue("$id", id ?? string.Empty);

            _logger.LogInformation("Sending command " + command.CommandText);

            var deleteResult = command.ExecuteNonQuery();
            _logger.LogInformation($"Deleted with result {deleteResult}");

            transaction.Commit();
        }

    }

    /// <summary>
    /// Maps the first matching row through dbToItem and returns inside the loop. If no row matches
    /// it returns default(T), which is null for reference types.
    /// </summary>
    public T GetById(string id)
    {

        SqliteCommand command = _sqliteConn.CreateCommand();
        command.CommandText =
        @"
                        SELECT *
                        FROM " + TABLE + @"
                        WHERE id = $id
        ";
        command.Parameters.AddWithValue("$id", id);

        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {

                return dbToItem.Invoke(reader);
            }
        }

        return default;
    }



    /// <summary>
    /// Reads every row, maps each through dbToItem and logs it through the redaction serializer at
    /// debug level.
    /// </summary>
    public IList<T> List()
    {
        IList<T> result = new List<T>();

        _logger.LogDebug("Listing all {Table}", TABLE);

        SqliteCommand command = _sqliteConn.CreateCommand();
        command.CommandText = "SELECT * FROM " + TABLE;

        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                var item = dbToItem.Invoke(reader);
                _logger.LogDebug("Listed {Table} item {Item}", TABLE, MiteRix.Core.Logging.LoggingRedaction.SerializeForLog(item));
                result.Add(item);
            }
        }

        return result;
    }


    /// <summary>
    /// Returns the row count from ExecuteNonQuery, e.g. 1 for a single insert. If the command
    /// throws, the transaction is disposed without Commit and rolls back.
    /// </summary>
    public int Save(T item)
    {
            _logger.LogDebug("Saving {Table} item {Item}", TABLE, MiteRix.Core.Logging.LoggingRedaction.SerializeForLog(item));

        using (var transaction = _sqliteConn.BeginTransaction())
        {
            SqliteCommand command = _sqliteConn.CreateCommand();
            itemToCommand.Invoke(item, command);

            var result = command.ExecuteNonQuery();
                _logger.LogDebug("Saved {Table}, rows={Rows}", TABLE, result);
            transaction.Commit();

            return result;
        }


    }

    public void SetUp()
    {
        _logger.LogInformation("Opening db " + _dbFilePath + " TABLE " + TABLE);

        var connectionStringBuilder = new SqliteConnectionStringBuilder();
        connectionStringBuilder.DataSource = _dbFilePath;
        // ReadWriteCreate makes the database file if it is missing, but not its folder.
        connectionStringBuilder.Mode = SqliteOpenMode.ReadWriteCreate;
        var connectionString = connectionStringBuilder.ToString();
        _sqliteConn = new SqliteConnection(connectionString);

        _sqliteConn.Open();

        // The tables come from sytarex.sql in the common resources folder; its statements only
        // create what is missing, so a new database file gets its tables on first use.
        var schemaCommand = _sqliteConn.CreateCommand();
        // The whole script runs as one command, which can hold several statements. ReadAllText
        // throws if the resource file is missing, so the repository can't be built without it.
        schemaCommand.CommandText = File.ReadAllText(Providers.ResourcePathProvider.GetResourceFilePath("sytarex.sql"));
        schemaCommand.ExecuteNonQuery();
    }
}
