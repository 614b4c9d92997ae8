// Part of the APOGEE launch monitor stand-in: answers the firmware update requests (the uploaded files, the install, the reboot).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ApogeeDevice
{
    // Firmware updates: the files the AID uploads are kept in a folder, StartUpdate installs them and the Reboot that
    // follows runs the version their manifest names.
    public partial class Device
    {
        // how StartUpdate is answered: "ok", "fail", or "miss" (the first file that is not the manifest is lost and asked for again once)
        public string sUpdateAnswer = "ok";
        public readonly List<string> lsUpdateFilesReceived = new List<string>();
        private int m_iExpectedUpdateFiles;
        private string m_sReceivingFile;
        private string m_sInstalledVersion;

        private string UpdateFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "apogee-device-" + Settings.Port, "Update"); }
        }

        private void RegisterFirmware()
        {
            Register("PrepForFWUpdate", json => Send("ReadyForFWPackage"));
            Register("ExpectedUpdateFiles", json =>
            {
                m_iExpectedUpdateFiles = json.Value<int>("Count");
                lsUpdateFilesReceived.Clear();
                if (Directory.Exists(UpdateFolder))
                {
                    Directory.Delete(UpdateFolder, true);
                }
                Directory.CreateDirectory(UpdateFolder);
            });
            Register("StartSendZipFile", json => m_sReceivingFile = Path.GetFileName(((string)json["FileName"]).Replace('\\', '/')));
            Register("Data", json =>
            {
                lsUpdateFilesReceived.Add(m_sReceivingFile);
                if (sUpdateAnswer == "miss" && !m_sReceivingFile.EndsWith(".manifest"))
                {
                    sUpdateAnswer = "missed";
                    Console.WriteLine("Update file " + m_sReceivingFile + " lost");
                    return;
                }
                File.WriteAllBytes(Path.Combine(UpdateFolder, m_sReceivingFile), Convert.FromBase64String((string)json["Data"]));
                Console.WriteLine("Update file " + m_sReceivingFile + " stored");
            });
            // the answer comes a second later, as an install takes a while
            Register("StartUpdate", json =>
            {
                string sManifest = Directory.GetFiles(UpdateFolder, "*.manifest").FirstOrDefault();
                JObject manifest = sManifest == null ? null : JObject.Parse(File.ReadAllText(sManifest));
                List<string> lsMissed = manifest == null ? new List<string>()
                    : ((JObject)manifest["Files"]).Properties().Select(p => p.Name).Where(s => !File.Exists(Path.Combine(UpdateFolder, s))).ToList();
                string sAnswer = "InstallFailed";
                if (sUpdateAnswer == "missed" && lsMissed.Count > 0)
                {
                    sUpdateAnswer = "ok";
                    sAnswer = "MissedFilesRequest";
                }
                else if (sUpdateAnswer == "ok" && manifest != null && lsMissed.Count == 0 && Directory.GetFiles(UpdateFolder).Length >= m_iExpectedUpdateFiles)
                {
                    m_sInstalledVersion = (string)manifest["Version"];
                    sAnswer = "InstallFinished";
                }
                Console.WriteLine("StartUpdate: " + sAnswer);
                Task.Delay(1000).ContinueWith(task => Send(sAnswer, sAnswer == "MissedFilesRequest" ? new { FileList = lsMissed } : null));
            });
            Register("Reboot", json =>
            {
                State.sVersion = m_sInstalledVersion ?? State.sVersion;
                m_sInstalledVersion = null;
                Reboot();
            });
        }
    }
}
