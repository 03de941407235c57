using System;
using System.IO;
using SQLite;
using ZalvaZo.Models;

namespace ZalvaZo
{
    /// <summary>
    /// The app's local database, a file in the user's personal folder, opened once.
    /// </summary>
    public static class LocalDb
    {
        public static readonly SQLiteConnection database = Open();

        private static SQLiteConnection Open()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "ZalvaZo.db3");
            var connection = new SQLiteConnection(path);
            connection.CreateTable<LogResult>();
            connection.CreateTable<History>();
            connection.CreateTable<Outbox>();
            return connection;
        }
    }
}
