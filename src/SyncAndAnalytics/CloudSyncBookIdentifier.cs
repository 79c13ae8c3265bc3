/*
 * Holds the string that identifies a book to the sync server. It starts empty and is then set to
 * either the book's DRM id or, when there is none, an uppercase hex MD5 digest of the file's
 * bytes.
 */
using System;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json.Linq;

using Fennovan.JalsaVel;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudSyncBookIdentifier
    {
        private readonly ReaderViewModel m_readerViewModel;
        public string Identifier { get; private set; }
        public ReaderViewModel ReaderViewModel
        {
            get { return m_readerViewModel; }
        }
        
        public CloudSyncBookIdentifier(ReaderViewModel readerViewModel)
        {
            m_readerViewModel = readerViewModel;
            ResetIdentifier();
        }
        
        public CloudSyncBookIdentifier(CloudSyncBookIdentifier source)
        {
            m_readerViewModel = source.ReaderViewModel;
            Identifier = source.Identifier;
        }
        
        public void ResetIdentifier()
        {
            Identifier = String.Empty;
        }
        
        /// <summary>
        /// A non-empty drmId is used as it is; a null or empty one makes the identifier a hash of
        /// the whole file, read again on each call.
        /// </summary>
        public void ResetIdentifier(string filename, string drmId)
        {
            if (String.IsNullOrEmpty(drmId))
            {
                Identifier = ComputeFileHash(filename);
            } 
            else
            {
                Identifier = drmId;
            }
        }

        private string ComputeFileHash(string filename)
        {
            byte[] hashValue;
        
            // FileShare.ReadWrite lets the hash run while other handles have the file open for
            // writing; a missing or locked file throws from here.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var hasher = new MD5CryptoServiceProvider())
                    hashValue = hasher.ComputeHash(stream);

            // Two hex digits per byte, so the 16-byte MD5 digest gives 32 characters; byte 0x0A
            // appends "0A".
            var hashString = new StringBuilder(hashValue.Length * 2);

            foreach (byte b in hashValue)
            {
                hashString.AppendFormat("{0:X2}", b);
            }

            return hashString.ToString();
        }
    }
}
