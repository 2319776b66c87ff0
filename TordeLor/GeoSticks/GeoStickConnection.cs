using System;
using CommunityToolkit.Mvvm.ComponentModel;
using System.IO;
using System.Collections.Generic;
using ExcelDataReader;

namespace TordeLor.GeoSticks
{
    public class GeoStickConnection : ObservableObject

    {
        /// <summary>
        /// Built fresh from the enum on every read, so a picker bound to it always lists every
        /// member in declaration order.
        /// </summary>
        public System.Array ConnectionTypes => Enum.GetValues(typeof(ConnectionTypeEnum)); // List of connection types

        /// <summary>
        /// Local SQLite is the starting choice, so a new connection needs no username or password
        /// before it is first used.
        /// </summary>
        private ConnectionTypeEnum _connectionType = ConnectionTypeEnum.SqliteLocal; // holder for ConnectionType = default is Sqlite
        public ConnectionTypeEnum ConnectionType
        {
            get => _connectionType; // Get the connection type
            set => SetProperty(ref _connectionType, value); // Set the connection type
        }

        /// <summary>
        /// NotSet marks a connection that has never been tried, as opposed to one that was tried
        /// and failed.
        /// </summary>
        private ConnectionStateEnum _connectionState = ConnectionStateEnum.NotSet; // holder for ConnectionState = default is NotSet
        public ConnectionStateEnum ConnectionState
        {
            get => _connectionState; // Get the connection state
            set => SetProperty(ref _connectionState, value); // Set the connection state
        }

        /// <summary>
        /// The starting value is placeholder text, not a real path, so any code that opens the
        /// source must not treat it as a usable file.
        /// </summary>
        private string _connectionString = "Path To Excel"; // holder for ConnectionString
        public string ConnectionString
        {
            get => _connectionString; // Get the connection string
            set => SetProperty(ref _connectionString, value); // Set the connection string
        }

        /// <summary>
        /// The starting value is placeholder text shown in the UI, not a credential.
        /// </summary>
        private string _connectionDBUsername = "UserName"; // holder for ConnectionDBUsername  -  If SQLiteLocal or Excel, this is not used
        public string ConnectionDBUsername
        {
            get => _connectionDBUsername; // Get the connection DB Username
            set => SetProperty(ref _connectionDBUsername, value); // Set the connection DB
        }

        private string _connectionDBPassword = "Password"; // holder for ConnectionDBPassword  -  If SQLiteLocal or Excel, this is not used
        public string ConnectionDBPassword
        {
            get => _connectionDBPassword; // Get the connection DB Password
            set => SetProperty(ref _connectionDBPassword, value); // Set the connection DB
        }

        /// <summary>
        /// Left null until assigned, so callers must check for null before they read or iterate it.
        /// </summary>
        private List<GeoStickTableDefinitionDB> _tableDefinitionsDB; // holder for Table Definitions
        public List<GeoStickTableDefinitionDB> TableDefinitions
        {
            get => _tableDefinitionsDB; // Get the table definitions
            set => SetProperty(ref _tableDefinitionsDB, value); // Set the table definitions
        }

        /// <summary>
        /// Kept apart from the database definitions so each source type keeps its own mapping; this
        /// one also starts as null.
        /// </summary>
        private List<GeoStickTableDefinitionExcel> _tableDefinitionsExcel; // holder for Excel Table Definitions
        public List<GeoStickTableDefinitionExcel> TableDefinitionsExcel
        {
            get => _tableDefinitionsExcel; // Get the table definitions
            set => SetProperty(ref _tableDefinitionsExcel, value); // Set the table definitions
        }

    }
}
