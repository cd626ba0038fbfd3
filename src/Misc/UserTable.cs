/*
 * Decrypts the registry blob into an in-memory map from card IDm to the registered user name,
 * domain and PIN, and answers lookups by IDm. Context builds a fresh table on each ReLoadEnc and
 * looks cards up with Find on every changed reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OctpassInputIgnore.Misc
{
    /// <summary>
    /// 登録済みカードの一覧。レジストリの device01 を復号したもの
    /// </summary>
    public class UserTable
    {
        public class Entry
        {
            public string CardId { get; set; }
            public string UserName { get; set; }
            public string DomainName { get; set; }
            public string PIN { get; set; }
        }

        /// <summary>
        /// Keys compare without regard to case, so "012e" finds an entry stored as "012E".
        /// </summary>
        private readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>( StringComparer.OrdinalIgnoreCase );

        /// <summary>
        /// AES-128-CBC, PKCS7. The first 16 bytes are the IV, the rest the lines
        /// "IDm,UserName,DomainName,PIN" in UTF-8.
        /// </summary>
        public UserTable( byte[ ] enc, byte[ ] key )
        {
            byte[ ] iv = new byte[ 16 ];
            Array.Copy( enc, iv, iv.Length );

            string text;
            using ( Aes aes = Aes.Create( ) )
            using ( ICryptoTransform decryptor = aes.CreateDecryptor( key, iv ) )
            {
                // Aes.Create defaults to CBC with PKCS7 padding, so no mode is set here. Bad
                // padding throws CryptographicException, which is not caught here.
                text = Encoding.UTF8.GetString( decryptor.TransformFinalBlock( enc, iv.Length, enc.Length - iv.Length ) );
            }

            using ( StringReader reader = new StringReader( text ) )
            {
                string line;
                while ( ( line = reader.ReadLine( ) ) != null )
                {
                    string[ ] items = line.Split( ',' );
                    // Lines without exactly four fields, such as blank lines or lines with a comma
                    // inside a value, are skipped without notice.
                    if ( items.Length == 4 )
                    {
                        // A repeated IDm overwrites the earlier entry, so the last such line wins.
                        entries[ items[ 0 ] ] = new Entry { CardId = items[ 0 ], UserName = items[ 1 ], DomainName = items[ 2 ], PIN = items[ 3 ] };
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the card is not registered.
        /// </summary>
        public Entry Find( string cardId )
        {
            Entry entry;
            // TryGetValue leaves entry null when there is no match; a null cardId would throw, but
            // Context only passes non-empty IDs.
            entries.TryGetValue( cardId, out entry );
            return entry;
        }
    }
}
