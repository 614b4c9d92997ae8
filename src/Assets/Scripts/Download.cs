using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Apogee.Comms;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    // The firmware package of Product.Version: its manifest ({"Version", "Files": {name: SHA-256}}) and the files it lists,
    // fetched from ServerPath/Version/ into API_Table.sDownloadPath.
    public class Download
    {
        private readonly Product m_product;
        private CancellationTokenSource m_cancel;

        public Download(Product product)
        {
            m_product = product;
        }

        public static string DownloadManifest(FileDownloader fileDownloader, string sUrl, string sLocalPath)
        {
            return fileDownloader.DownloadFile(sUrl, sLocalPath);
        }

        /// <summary>
        /// Each start makes a new token source, so a token cancelled by an earlier Pause does not
        /// stop the new thread. State is set before the thread starts so it reads Downloading at
        /// once.
        /// </summary>
        public void Start()
        {
            m_cancel = new CancellationTokenSource();
            CancellationToken token = m_cancel.Token;
            m_product.State = ProgramState.Downloading;
            new Thread(() => Fetch(token)) { IsBackground = true }.Start();
        }

        public void Pause()
        {
            // The null check covers a Pause that comes before any Start. Cancelling only stops the
            // worker at its next read; the worker then returns without touching State, so State
            // stays Paused.
            m_cancel?.Cancel();
            m_product.State = ProgramState.Paused;
        }

        /// <summary>
        /// True only when the local manifest names this Version and every file it lists matches its
        /// SHA-256 hash. Any error, such as a missing file, a malformed manifest or a missing
        /// "Files" entry, counts as false.
        /// </summary>
        public bool LocalVersionExists()
        {
            try
            {
                JObject manifest = JObject.Parse(File.ReadAllText(Path.Combine(API_Table.sDownloadPath, m_product.ManifestName)));
                if ((string)manifest["Version"] != m_product.Version)
                {
                    return false;
                }
                foreach (JProperty file in ((JObject)manifest["Files"]).Properties())
                {
                    byte[] hash = SHA256.HashData(File.ReadAllBytes(Path.Combine(API_Table.sDownloadPath, file.Name)));
                    // Convert.ToHexString gives uppercase hex, so the comparison ignores case.
                    if (!Convert.ToHexString(hash).Equals((string)file.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Fetch(CancellationToken token)
        {
            string sUrl = m_product.ServerPath + "/" + m_product.Version + "/";
            string sResult = "Success";
            // A package that already verifies is not fetched again. sResult stays "Success" and
            // the final check passes.
            if (!LocalVersionExists())
            {
                try
                {
                    // Removes files left over from another version, so the folder holds only this
                    // package.
                    if (Directory.Exists(API_Table.sDownloadPath))
                    {
                        Directory.Delete(API_Table.sDownloadPath, true);
                    }
                    FileDownloader fileDownloader = new FileDownloader();
                    string sManifest = Path.Combine(API_Table.sDownloadPath, m_product.ManifestName);
                    sResult = fileDownloader.DownloadFile(sUrl + m_product.ManifestName, sManifest, null, token);
                    if (sResult == "Success")
                    {
                        foreach (JProperty file in ((JObject)JObject.Parse(File.ReadAllText(sManifest))["Files"]).Properties())
                        {
                            sResult = fileDownloader.DownloadFile(sUrl + file.Name, Path.Combine(API_Table.sDownloadPath, file.Name), null, token);
                            if (sResult != "Success")
                            {
                                // Stops at the first failed file. The remaining files stay
                                // missing, so the final check fails too.
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    sResult = e.Message;
                }
            }
            if (token.IsCancellationRequested)
            {
                return;
            }
            // Hashes are checked again after downloading, so a file that arrived but differs from
            // the manifest ends in Error.
            if (sResult == "Success" && LocalVersionExists())
            {
                m_product.State = ProgramState.Verifying;
                ApogeeComms.SendPrepForFWUpdateMessage();
            }
            else
            {
                Debug.Log("Firmware " + m_product.Version + " download failed: " + (sResult == "Success" ? "the files do not match the manifest" : sResult));
                m_product.State = ProgramState.Error;
            }
        }
    }
}
