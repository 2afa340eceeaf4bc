/*
 * Keeps a library folder under the common application data directory in step with a copy published
 * on a web server, and offers helpers that the library entries share. Init reads the local version
 * record and the web one and sets IsOld from comparing them. UpdateLibrary then uses the web
 * record's zip file name to download the archive, wipe the folder and unpack it with UnzipFile, so
 * Init must have succeeded first. The password properties and the public Encrypt/Decrypt pair
 * share one key and IV derived from a fixed passphrase and salt, so text encrypted here can only
 * be read back through Decrypt. Files can also be pushed to an FTP folder, and parameter names are
 * resolved to addresses and pages through SigmaStudioAddressLookup.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.Cache;

using System.IO;

namespace RALBEVAN.RENNEDOR.Library_Objects
{
    public class Library
    {

        /// <summary>
        /// Set only by Init: true when there is no local version file or the local record compares
        /// lower than the web one, and false after any exception.
        /// </summary>
        bool isOld = false;
        public bool IsOld { get { return isOld; } }

        public enum LibraryObjectTypes { Compensation, CompensationInstaller1, CompensationInstaller2, CompensationInstaller3, SourceSelection, PowerModule, Speaker, Mute, Gain, Delay, None, EnableSecondPage, BassManagementEQ };

        public const string LibraryBaseURL = "http://downloads.example/ToolsLibraries/";
        /// <summary>
        /// The same file name is used both under LibraryBaseURL for the web record and under
        /// RootPath for the local record.
        /// </summary>
        public const string LibrarayVersionFile = "LibraryVersion.pml";

        public const string LibrarayFTPUrl = "ftp://ftp.example/public_html/pmamanager";

        private const string LibrarayFtpUser = "FTP_USER_PLACEHOLDER";
        private const string LibrarayFtpPassword = "FTP_PASSWORD_PLACEHOLDER";
        /// <summary>
        /// This passphrase feeds PasswordDeriveBytes in both Encrypt and Decrypt, so changing it
        /// makes every string encrypted earlier unreadable.
        /// </summary>
        static private string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Filled by Init from the web copy of the version file; null until then, and UpdateLibrary
        /// needs it for the zip file name.
        /// </summary>
        private LibraryVersionInformation latestLibrary;
        /// <summary>
        /// Filled by Init from the local version file; it stays null when that file does not exist.
        /// </summary>
        private LibraryVersionInformation currentLibrary;



        #region INIT

        /// <summary>
        /// Upload a file to a sertain FTP folder.
        /// </summary>
        /// <param name="FileNameFullPath"></param>
        /// <returns></returns>
        public static FtpWebResponse FtpUploadFile(string FileNameFullPath)
        {
            //get the file name, and combine it with the FTP folder path to get the file full path on the FTP
            String fileName = System.IO.Path.GetFileName(FileNameFullPath); 
            // Only the bare file name is kept, so any local folders in the path are dropped on the
            // server side.
            string uploadToPathUrl = System.IO.Path.Combine(Library.LibrarayFTPUrl, fileName);
            
            // create the File Transfer Protocol Request
            FtpWebRequest ftpClient = (FtpWebRequest)FtpWebRequest.Create(uploadToPathUrl);            
            ftpClient.Method = WebRequestMethods.Ftp.UploadFile;
            // The upload uses the class's fixed credentials, not any credentials supplied by the
            // caller.
            ftpClient.Credentials = new NetworkCredential(LibrarayFtpUser, LibrarayFtpPassword);

            // read the specified file in the local machine as an array of bytes
            byte[] byteFile = File.ReadAllBytes(FileNameFullPath);

            // set the payload of the FTP
            ftpClient.ContentLength = byteFile.Length;

            // open a stream to the FTP, write the bytes and finally close the response.
            Stream stream = ftpClient.GetRequestStream();
            // The whole file is first read into memory, and ContentLength was set to its byte
            // count before this write.
            stream.Write(byteFile, 0, byteFile.Length);
            stream.Close();

            // The response is returned still open, so the caller owns it and must read its status
            // and close it.
            FtpWebResponse response = (FtpWebResponse)ftpClient.GetResponse(); // communicate to the FTP

            return response;
        }

        /// <summary>
        /// Returns null when the local version file does not exist; otherwise returns whatever
        /// Deserialize writes into the ref argument.
        /// </summary>
        public static LibraryVersionInformation GetLocalVersion()
        {
            LibraryVersionInformation lvi = null;
            string localLibraryVersion = Library.RootPath() + "\\" + LibrarayVersionFile;
            if (System.IO.File.Exists(localLibraryVersion))
                LibraryVersionInformation.Deserialize(ref lvi, Library.RootPath() + "\\" + LibrarayVersionFile);
            return lvi;
        }

        public void SaveLocalVersion()
        {
            string localLibraryVersion = Library.RootPath() + "\\" + LibrarayVersionFile;
            // Overwrites the local version file with currentLibrary, which is null unless Init
            // found a local file.
            LibraryVersionInformation.Serialize(this.currentLibrary, Library.RootPath() + "\\" + LibrarayVersionFile);
        }

        /// <summary>
        /// Returns false, with IsOld cleared, if reading either record throws. If the local read
        /// succeeds and the web read then fails, currentLibrary keeps the value it has already
        /// read.
        /// </summary>
        public bool Init()
        {
            try
            {
                string localLibraryVersion = Library.RootPath() + "\\" + LibrarayVersionFile;
                if (System.IO.File.Exists(localLibraryVersion))
                {
                    LibraryVersionInformation.Deserialize(ref this.currentLibrary, Library.RootPath() + "\\" + LibrarayVersionFile);
                    LibraryVersionInformation.DeserializeFromUrl(ref this.latestLibrary, LibraryBaseURL + LibrarayVersionFile);
                    // Only a CompareTo result of exactly -1 marks the library as old. An equal or
                    // newer local record leaves IsOld false.
                    this.isOld = (this.currentLibrary.CompareTo(this.latestLibrary) == -1);
                }
                else
                {
                    LibraryVersionInformation.DeserializeFromUrl(ref this.latestLibrary, LibraryBaseURL + LibrarayVersionFile);
                    // With no local record, the library counts as old whatever the web version is.
                    this.isOld = true;
                }
            }
            catch (Exception)
            {
                this.isOld = false;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Needs a prior successful Init, because latestLibrary supplies the zip name. Download and
        /// IO exceptions propagate to the caller, so the method returns true only when every step
        /// has finished.
        /// </summary>
        public bool UpdateLibrary()
        {
            // The temporary archive lives inside the library root itself.
            string downloadLocation = Library.RootPath() + "\\temp.zml";
            if (!Directory.Exists(Library.RootPath()))
                Directory.CreateDirectory(Library.RootPath());
            if (File.Exists(downloadLocation))
                File.Delete(downloadLocation);
            WebClient client = new WebClient();
            client.DownloadFile(LibraryBaseURL + this.latestLibrary.ZipFileName, downloadLocation);

            // The recursive delete also removes the temp.zml downloaded just above. The download
            // after the folder is recreated is the one that gets unpacked, and that file then
            // stays in the root beside the extracted files.
            System.IO.Directory.Delete(Library.RootPath(), true);
            System.IO.Directory.CreateDirectory(Library.RootPath());
            client.DownloadFile(LibraryBaseURL + this.latestLibrary.ZipFileName, downloadLocation);
            UnzipFile(downloadLocation, Library.RootPath());
            return true;
        }

        /// <summary>
        /// Walks the archive entry by entry and writes each file's bytes into the folder, keeping
        /// the relative paths stored in the archive.
        /// </summary>
        private static void UnzipFile(string zipFilePath, string folder)
        {
            using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(zipFilePath)))
            {
                // The trailing backslash makes the prefix test below compare against the folder
                // boundary, so a sibling folder such as "LibrariesOld" does not pass as being
                // inside "Libraries".
                string s = folder + @"\";
                ZipEntry theEntry;
                while ((theEntry = zipStream.GetNextEntry()) != null)
                {
                    // Any entry whose resolved path leaves the target folder, for example
                    // "..\x.txt", is skipped without being written.
                    if (!Path.GetFullPath(s + theEntry.Name).StartsWith(Path.GetFullPath(s), StringComparison.OrdinalIgnoreCase))
                        continue;
                    String directoryName = Path.GetDirectoryName(theEntry.Name);
                    String fileName = Path.GetFileName(theEntry.Name);
                    Directory.CreateDirectory(s + directoryName);
                    // An entry with an empty file name is a directory entry only, and creating its
                    // directory above is all it needs.
                    if (fileName != String.Empty)
                    {
                        string path = s + theEntry.Name;
                        if (File.Exists(path))
                        {
                            // The read-only flag is cleared first so that Delete does not fail on
                            // a protected file.
                            File.SetAttributes(path, FileAttributes.Normal);
                            File.Delete(path);
                        }
                        FileStream streamWriter = File.Create(path);
                        int size = 2048;
                        byte[] data = new byte[2048];
                        while ((true))
                        {
                            // Read returns only the current entry's bytes, at most 2048 per call,
                            // and returns 0 at the end of the entry, which ends the copy.
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                    }
                }
                zipStream.Close();
            }
        }


        #endregion INIT

        #region PROPERTIES

        public LibraryVersionInformation WebLibraryInfo { get { return this.latestLibrary; } }
        public LibraryVersionInformation LocalLibrayInfo { get { return this.currentLibrary; } }

        // Null when the local library holds no such password (or an empty one), so no PASSWORD
        // argument, not even a missing or empty one, matches it.
        public string TempCurrentLibrayProPassword { get { if ((this.currentLibrary != null) && !string.IsNullOrEmpty(this.currentLibrary.TempEncryptedProPassword)) return Library.Decrypt(this.currentLibrary.TempEncryptedProPassword); else return null; } }
        /// <summary>
        /// Like the Temp variant, this gives null rather than decrypting when there is no local
        /// record or the stored value is empty.
        /// </summary>
        public string CurrentLibrayProPassword { get { if ((this.currentLibrary != null) && !string.IsNullOrEmpty(this.currentLibrary.EncryptedProPassword)) return Library.Decrypt(this.currentLibrary.EncryptedProPassword); else return null; } }
        /// <summary>
        /// Unlike the two properties above, this gives an empty string when there is no web record,
        /// and it does not check the stored value before decrypting it.
        /// </summary>
        public string LatestLibraryProPassword { get { if (this.latestLibrary != null) return Library.Decrypt(this.latestLibrary.EncryptedProPassword); else return ""; } }
        #endregion PROPERTIES


        // when it comes to getting a user selected value to send to an Sigma API call, this is a convenient method for it.
        public static uint NameToAddress(string parameterName)
        {
            // Resolution is done entirely by the SigmaStudioAddressLookup singleton.
            return SigmaStudioAddressLookup.Instance.GetAddress(parameterName);
        }

        // this method is not the standard PageAddress that you are used to.  This is a convenient method for SigmaStudio calls.
        public static uint NameToMemoryPage(string parameterName)
        {
            // Returns the page that the lookup singleton holds for the name, not a page computed
            // here.
            return SigmaStudioAddressLookup.Instance.GetPage(parameterName);
        }

        // the root directory for all of our libraries
        // this is used to auto update the models for each type.
        public static string RootPath()
        {
            // The root is a fixed chain of subfolders under CommonApplicationData, and it sits in
            // a different parent folder from the custom and default roots below.
            string path = System.String.Format("{0}\\SeltaFen\\Automator\\Libraries",
                Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
            return path;
        }
        // the root directory for custom libraries created by the user of the tools (this pc)
        public static string RootPathCustom()
        {
            // This is a sibling of RootPathDefaultLibraries under the same parent folder.
            string path = System.String.Format("{0}\\RALBEVAN\\RENNEDOR Manager\\CustomLibraries",
                Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
            return path;
        }
        public static string RootPathDefaultLibraries()
        {
            string path = System.String.Format("{0}\\RALBEVAN\\RENNEDOR Manager\\DefaultLibraries",
                Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData));
            return path;
        }

        static byte[] Encrypt(byte[] clearText, byte[] Key, byte[] IV)
        {

            MemoryStream ms = new MemoryStream();
            // Rijndael.Create uses its defaults, which are CBC mode and PKCS7 padding. The 32-byte
            // key supplied by the string overload selects a 256-bit key.
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Closing the CryptoStream flushes the final padded block; reading ms before this
            // would leave that block out.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        /// <summary>
        /// A universal way to encrypt a key.  You can call Decrypt to reverse.
        /// </summary>
        /// <param name="clearText"></param>
        /// <returns></returns>
        public static string Encrypt(string clearText)
        {
            // The text is encoded as UTF-16, and Decrypt decodes with the same encoding.
            byte[] clearBytes =
              System.Text.Encoding.Unicode.GetBytes(clearText);
            // The salt is fixed, so the same passphrase always yields the same key and IV, which
            // Decrypt depends on to rebuild them.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Library.encryptionKey,
                new byte[] {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
												 0x09, 0x0a, 0x0b, 0x0c});
            // Order matters: the first 32 derived bytes become the key and the next 16 become the
            // IV, and Decrypt must draw them in the same order.
            byte[] encryptedData = Encrypt(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));
            // Base64 turns the cipher bytes into text that can be stored in the XML version
            // records.
            return Convert.ToBase64String(encryptedData);
        }

        static byte[] Decrypt(byte[] cipherData,
                                    byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
                alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Close processes the last block and removes its padding, so data encrypted with
            // another key or IV usually throws a CryptographicException at this point.
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }


        /// <summary>
        /// A convenient, standard way to decrypt keys and any data that you encrypted with Encrypt();
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText)
        {
            // Text that is not valid Base64 throws a FormatException here, before any decryption
            // is attempted.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Library.encryptionKey,
                new byte[] {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
												 0x09, 0x0a, 0x0b, 0x0c});
            byte[] decryptedData = Decrypt(cipherBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));

            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }

    }
}
