/*
 * Loads a map-name-to-song lookup once from OnlineEngine into the shared Instance and answers
 * lookups from it. Initialize must resolve before FindSong can find anything; until then every
 * lookup returns null.
 */
using UnityEngine;
using uPromise;
using System.Collections.Generic;

namespace LanmeRo.JDTV
{
    public class SongDatabase
    {
        public class SongEntry
        {
            public string Title;
            public string Artist;
        }

        // singleton
        public static readonly SongDatabase Instance = new SongDatabase();

        private bool databaseLoaded = false;
        private Dictionary<string, SongEntry> songEntries = new Dictionary<string, SongEntry>();
        
        public Promise Initialize()
        {
            if (databaseLoaded)
            {
                // Once loaded, returns a promise whose deferred action resolves at once, so
                // callers chain the same way either way.
                return PromiseFactory.StartNewDeferred((dfd) => { dfd.Resolve(); }, 0, null);
            }
            
            var deferred = new Deferred();

            OnlineEngine.SongDatabase.QuerySongDatabase()
                .Then(database =>
                {
                    // The flag is set before the entries are added, and Dictionary.Add throws on a
                    // duplicate key in the payload.
                    databaseLoaded = true;

                    foreach (var element in database.Children)
                    {
                        var entry = new SongEntry();
                        entry.Title = element.Value.GetFieldAsString("title", string.Empty);
                        entry.Artist = element.Value.GetFieldAsString("artist", string.Empty);
                        songEntries.Add(element.Key, entry);
                    }

                    deferred.Resolve();
                })
                .Fail(() =>
                {
                    deferred.Reject();
                });

            return deferred.Promise;
        }
        
        public SongEntry FindSong(string mapName)
        {
            if (songEntries.ContainsKey(mapName))
            {
                return songEntries[mapName];
            }

            // Unknown map names give null rather than throwing.
            return null;
        }
    }
}
