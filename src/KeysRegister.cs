/*
 * Two registries map a handle back to a stored key string, and both guard their store with a lock.
 * KeysRegister stores each key under a string token and hands it out only once: GetKey removes the
 * entry as it returns it, so a second lookup with the same token gets null. KeysRegister22 instead
 * appends entries to a list and returns the list position as the handle, and it releases the key
 * only when the caller's user ID matches.
 */
using System;
using System.Collections.Generic;

namespace MelraBex
{
    public class KeysRegister
    {
        class CacheKey
        {
            public ObjectAging CreateTime{ get; set; }
            public string Token { get; set; }
            public string Key { get; set; }
            public CacheKey(string token,string key)
            {
                CreateTime = DateTime.Now;
                Token = token;
                Key = key;
            }
        }
        
         Dictionary<string, CacheKey> CacheKeys = new Dictionary<string, CacheKey>();

        public int Count
        {
            get
            {
                 return CacheKeys.Count;
            }
        }

        public void Register(string token,string key)
        {
            lock (CacheKeys)
            {
                // A repeated token is ignored, so the first key registered for it stays until
                // GetKey consumes it or Reset clears everything.
                if (CacheKeys.ContainsKey(token))
                    return;

                CacheKeys.Add(token, new CacheKey(token, key));
            }
        }

        public string GetKey(string token)
        {
            lock (CacheKeys)
            {
                try
                {
                    CacheKey item = null;
                    if (CacheKeys.TryGetValue(token, out item))
                    {
                        // Removing the entry before returning it is what makes each token
                        // single-use.
                        CacheKeys.Remove(token);
                        return item.Key;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            // Reached for an unknown or already-used token, and also when the lookup throws, since
            // the empty catch swallows the exception.
            return null;
        }

        public void Reset()
        {
            lock (CacheKeys)
            {
                CacheKeys.Clear();
            }
        }
    }

    public class KeysRegister22
    {
        class CacheKey
        {
            public int UserID { get; set; }
            public string Key { get; set; }
            
            public CacheKey(int uid, string  k )
            {
                UserID = uid;
                Key = k;
            }
        }

        public static readonly KeysRegister Keys = new KeysRegister();
        List<CacheKey> CacheKeys = new List<CacheKey>();
        /// <summary>
        /// GetKey adds StartIndex to the caller's index, but Register does not use it, so the
        /// handles Register returns start at 0.
        /// </summary>
        public int StartIndex = 0;
        public int Register(int uid, string Key)
        {
            lock (CacheKeys)
            {
                // The handle is the count before Add, so the first registration returns 0 and the
                // second returns 1.
                int idx = CacheKeys.Count;
                CacheKeys.Add(new CacheKey(uid, Key));
                return idx;
            }
        }
        
        public string GetKey(int uid, int idx)
        {
            lock (CacheKeys)
            {
                // An index outside the list makes the List indexer throw instead of returning
                // null. With StartIndex 2 and idx 1, the entry at position 3 is read.
                var item = CacheKeys[idx + StartIndex];
                if (item.UserID == uid)
                {
                    return item.Key;
                }
            }
            return null;
        }
    }
}
