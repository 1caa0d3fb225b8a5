using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Windows;

namespace SonicJewels.Models
{
    /// <summary>
    /// Data context for the local database that contains the Game table.
    /// </summary>
    public class MainDataContext : DataContext
    {
        /// <summary>
        /// Initialization of the class, intended for this application.
        /// </summary>
        static MainDataContext()
        {
            // Every context created through CreateContext uses this isolated-storage path, so all
            // the methods below read and write the same database file.
            ConnectionString = "Data Source='Isostore:/Datas/database.sdf'";
        }

        /// <summary>
        /// Initializes a new instance of the context.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public MainDataContext(string connectionString)
            : base(connectionString)
        {
        }

        //=============================================================

        /// <summary>
        /// Gets the connection string for the database on disk.
        /// </summary>
        public static string ConnectionString
        {
            // Assigned once by the static constructor; the private setter keeps callers from
            // pointing the helpers at another file.
            get;
            private set;
        }

        /// <summary>
        /// Gets the Game table.
        /// </summary>
        public Table<Game> Games
        {
            get { return GetTable<Game>(); }
        }

        /// <summary>
        /// Creates the database if it does not exist, or return false if it already exists.
        /// </summary>
        public static bool CreateDatabaseIfExists()
        {
            // The context is disposed before returning, so the caller only gets the true/false
            // result about whether the database was just created.
            using (MainDataContext dc = CreateContext())
            {
                if (!dc.DatabaseExists())
                {
                    dc.CreateDatabase();
                    return true;
                }                
            }

            // Reached when the database file already exists; nothing is created or changed then.
            return false;
        }

        /// <summary>
        /// Creates the standard context for the main database.
        /// </summary>
        /// <returns>Context.</returns>
        public static MainDataContext CreateContext()
        {
            return new MainDataContext(ConnectionString);
        }

        //=============================================================

        /// <summary>
        /// Adds the specified game to the database.
        /// </summary>
        /// <param name="game">The game.</param>
        public static void AddGame(Game game)
        {
            AddGames(new Game[] { game });
        }

        /// <summary>
        /// Adds the specified games to the database.
        /// </summary>
        /// <param name="games">The games.</param>
        public static void AddGames(IEnumerable<Game> games)
        {
            // All inserts go through one SubmitChanges, so the games are written together in a
            // single submit. An empty sequence still opens a context and submits nothing.
            using (MainDataContext dc = CreateContext())
            {
                foreach (Game game in games)
                    dc.Games.InsertOnSubmit(game);

                dc.SubmitChanges();
            }
        }

        /// <summary>
        /// Loads all of the available games in the database.
        /// </summary>
        public static IList<Game> LoadGames()
        {
            IList<Game> result = null;

            using (MainDataContext dc = CreateContext())
            {
                // ToList runs the query before the context is disposed; a lazy query returned past
                // the using block would fail when enumerated.
                result = (from c in dc.Games
                               select c).ToList();
            }

            return result;
        }

        /// <summary>
        /// Reads the game.
        /// </summary>
        /// <param name="id">The id.</param>
        public static Game ReadGame(string id)
        {
            using (MainDataContext dc = CreateContext())
            {
                // Returns null when no row has this id. The entity is read inside a context that
                // is disposed on return, so later changes to it are not saved here; use WriteGame
                // for that.
                return (from c in dc.Games
                        where c.Id == id
                        select c).FirstOrDefault();
            }
        }

        /// <summary>
        /// Writes the game.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="lastPlayedTime">The last played time.</param>
        /// <param name="totalPlayedTick">The total played tick.</param>
        /// <param name="isCheatActivated">if set to <c>true</c> [is cheat activated].</param>
        /// <param name="cheatCode0">The cheat code0.</param>
        /// <param name="cheatCode1">The cheat code1.</param>
        /// <param name="cheatCode2">The cheat code2.</param>
        public static void WriteGame(string id, string name, int slot, DateTime? lastPlayedTime, long totalPlayedTick, bool isCheatActivated, string cheatCode0, string cheatCode1, string cheatCode2)
        {
            using (MainDataContext dc = CreateContext())
            {
                // The row is loaded again in this context so that the assignments below are
                // tracked and written out by SubmitChanges.
                Game game = (from c in dc.Games
                        where c.Id == id
                        select c).FirstOrDefault();

                // An unknown id leaves the database unchanged with no error, so WriteGame never
                // inserts a new game.
                if (game != null)
                {
                    game.LastPlayedTime = lastPlayedTime;
                    game.Name = name;
                    game.Slot = slot;
                    game.TotalPlayedTick = totalPlayedTick;
                    game.IsCheatActivated = isCheatActivated;
                    game.CheatCode0 = cheatCode0;
                    game.CheatCode1 = cheatCode1;
                    game.CheatCode2 = cheatCode2;

                    dc.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Deletes the game.
        /// </summary>
        /// <param name="id">The id.</param>
        public static void DeleteGame(string id)
        {
            using (MainDataContext dc = CreateContext())
            {
                Game game = (from c in dc.Games
                        where c.Id == id
                        select c).FirstOrDefault();

                // Deleting an id that does not exist does nothing.
                if (game != null)
                {
                    dc.Games.DeleteOnSubmit(game);

                    dc.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Reads the last game.
        /// </summary>
        public static Game ReadLastGame()
        {
            Game result = null;

            using (MainDataContext dc = CreateContext())
            {
                // Games with no last played time are skipped, so a game never played is never
                // returned. Returns null when no game has been played.
                result = (from c in dc.Games
                          where c.LastPlayedTime != default(DateTime?)
                          orderby c.LastPlayedTime descending
                          select c).FirstOrDefault();
            }

            return result;
        }
    }
}
