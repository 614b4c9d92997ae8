/*
 * Tests the Support menu's log package from end to end. Each test starts the dashboard, opens the
 * email form through the navigation handler and drives it with App's frame-stepping helpers.
 * StartServer listens on the port that the constructor writes into Scenes.sSupportUrl. The server
 * keeps each upload as a zip and a JSON header in this instance's folder, and Send fills the form,
 * waits for success and reads both files back. Connect must run before the form opens when the
 * package should carry the device's logs and serial.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using ApogeeDevice;
using Apogee.Comms;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VSDashboardLogs;
using Xunit;

namespace AID.Tests
{
    // The Support menu's log package, with and without the device stand-in, posted to the support server.
    public class SupportTests : IDisposable
    {
        /// <summary>
        /// The random hex suffix gives each test instance its own upload folder, so the Single() in
        /// Send sees only this test's package.
        /// </summary>
        private readonly string m_sFolder = Path.Combine(App.sRoot, "support-" + Guid.NewGuid().ToString("N"));
        private SupportServer m_server;
        private Device m_device;

        public SupportTests()
        {
            // Set before any form opens, so every send in this class goes to the server that
            // StartServer binds, or to nothing when a test never calls it.
            Scenes.sSupportUrl = "http://127.0.0.1:18702/email_logs";
        }

        public void Dispose()
        {
            // Null-conditional because not every test starts a server or a device.
            m_server?.Stop();
            m_device?.Stop();
        }

        private void StartServer()
        {
            m_server = new SupportServer(18702, m_sFolder);
            m_server.Start();
        }

        private void Connect()
        {
            m_device = new Device(new DeviceSettings { Port = 2396 });
            m_device.Start();
            App.StartDashboard();
            // Both conditions are needed: online alone could leave the serial empty, and the first
            // test reads that serial back from the header's Details.
            Assert.True(App.RunUntil(() => API_Table.bSystemOnline && API_Table.sDeviceSerial != "", 60));
        }

        private static EmailForm OpenSupport()
        {
            // Calls the menu handler directly instead of clicking, then waits for EmailFields to
            // show before it looks up the form component.
            App.Find<NavigationFunctions>().SupportMenu_Pressed();
            Assert.True(App.RunUntil(() => App.Shown("EmailFields"), 60));
            return App.Find<EmailForm>();
        }

        // Sends the filled form; returns the kept zip's entries, read as text, and its EmailContent header.
        private (ILookup<string, string> entries, JObject header) Send(EmailForm form)
        {
            // The header assertion in the first test expects exactly these four values.
            form.txtEmail.text = "ann@example.com";
            form.txtName.text = "Ann Lee";
            form.txtPhoneNumber.text = "5551234567";
            form.txtComment.text = "Fans are loud";
            form.SendEmailButton();
            Assert.True(App.RunUntil(() => form.SendSuccess.activeSelf, 30));
            // A few more frames after success give the loading animation time to hide, which the
            // next assertion checks.
            App.RunFor(0.2f);
            Assert.False(App.Shown("ThinkingLoadingAnim"));
            // Single() fails on zero or several packages, so each call expects exactly one upload
            // in this test's folder.
            string sZip = Directory.GetFiles(m_sFolder, "*.zip").Single();
            using (ZipArchive zip = ZipFile.OpenRead(sZip))
            {
                // Entries are read in full inside the using block because the archive closes on
                // return; the lookup allows repeated names, and the callers' Single() asserts that
                // each name occurs once. The header is the JSON file that shares the zip's name.
                return (zip.Entries.ToLookup(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd()),
                    JObject.Parse(File.ReadAllText(Path.ChangeExtension(sZip, ".json"))));
            }
        }

        [Fact]
        public void SupportWithTheDeviceSendsItsLogsTheDashboardsAndTheContactDetails()
        {
            StartServer();
            Connect();
            (ILookup<string, string> entries, JObject header) = Send(OpenSupport());

            // Every log that the device holds must appear under APOGEE_Logs/ with identical text.
            foreach (var log in m_device.Logs)
            {
                Assert.Equal(log.Value, entries["APOGEE_Logs/" + log.Key].Single());
            }
            Assert.Contains(entries, e => e.Key.StartsWith("VS_Dashboard_Log_") && e.Single().Length > 0);
            // The dashboard's own log must already hold the package-creation line, so it was
            // written before the log was zipped.
            Assert.Contains(entries, e => e.Key.StartsWith("Unity_Dashboard_Log_") && e.Single().Contains("CREATING LOG PACKAGE"));
            Assert.Contains(System.Diagnostics.Process.GetCurrentProcess().ProcessName, entries["CurrentlyRunningProcesses.txt"].Single());
            Assert.Equal(("Ann Lee", "ann@example.com", "5551234567", "Fans are loud", "AID"), ((string)header["Name"],
                (string)header["Email"], (string)header["PhoneNumber"], (string)header["Comment"], (string)header["App"]));
            // Details is a JSON string nested inside the header, so it is parsed a second time to
            // read Device.
            Assert.Equal("AP1-000123", (string)JObject.Parse((string)header["Details"])["Device"]);
        }

        [Fact]
        public void FormChecksItsFieldsAndTabMovesOn()
        {
            App.StartDashboard();
            EmailForm form = OpenSupport();
            // Each tuple is an email, a phone and the expected warning: a blank email, one without
            // @, one without a dot after @, a six-digit phone, and both wrong at once, which gives
            // one combined message.
            foreach ((string sEmail, string sPhone, string sWarning) in new[] { ("", "", "EMAIL CANNOT BE LEFT BLANK!"),
                ("ann.example.com", "", "INVALID EMAIL ADDRESS!"), ("ann@example", "", "INVALID EMAIL ADDRESS!"),
                ("ann@example.com", "555123", "INVALID PHONE NUMBER!"), ("ann", "555", "INVALID EMAIL and PHONE NUMBER!") })
            {
                // Resets the form before each case, so the warning comes from that case alone.
                form.RetryEmail();
                form.txtEmail.text = sEmail;
                form.txtPhoneNumber.text = sPhone;
                form.SendEmailButton();
                Assert.True(form.EmailWarning.activeSelf);
                Assert.Equal(sWarning, form.txtEmailWarning.text);
            }
            // Failed validation must not leave the navigation loading flag set.
            Assert.False(NavigationFunctions.bLoading);

            // A simulated pointer click focuses the email field, so the Tab presses start from it.
            form.txtEmail.OnPointerClick(new PointerEventData(EventSystem.current));
            foreach (InputField next in new[] { form.txtName, form.txtPhoneNumber, form.txtComment })
            {
                // Each Tab, followed by a tenth of a second of frames, must move focus on in the
                // order name, phone, comment.
                Input.PressKey(KeyCode.Tab);
                App.RunFor(0.1f);
                Assert.Same(next.gameObject, EventSystem.current.currentSelectedGameObject);
            }
        }

        [Fact]
        public void WithoutDeviceThePackageGoesWithoutItsLogsAndAServerDownShowsTheSendError()
        {
            // No server is started yet, so the first send fails.
            App.StartDashboard();
            EmailForm form = OpenSupport();
            form.txtEmail.text = "ann@example.com";
            form.SendEmailButton();
            Assert.True(App.RunUntil(() => form.SendError.activeSelf, 30));
            Assert.StartsWith("Error attempting to send logs", form.txtSendErrorMessage.text);

            StartServer();
            // RetryReport puts the form back into an editable state; Send then fills every field
            // and posts to the server that is now running.
            form.RetryReport();
            (ILookup<string, string> entries, JObject header) = Send(form);
            // "APOGEE_Logs/" is 12 characters long, so a bare folder entry is allowed but no file
            // under it.
            Assert.DoesNotContain(entries, e => e.Key.StartsWith("APOGEE_Logs/") && e.Key.Length > 12);
            Assert.Contains(entries, e => e.Key.StartsWith("VS_Dashboard_Log_"));
            // With no device linked, the header carries the placeholder serial.
            Assert.Equal("NOSERIAL", (string)JObject.Parse((string)header["Details"])["Device"]);
        }

        [Fact]
        public void LeavingTheFormWhileItSendsLeavesTheLogFree()
        {
            App.StartDashboard();
            EmailForm form = OpenSupport();
            form.txtEmail.text = "ann@example.com";
            form.SendEmailButton();
            // Half a second lets the send begin before the form is left, and no server is running
            // to answer it.
            App.RunFor(0.5f);
            App.Find<NavigationFunctions>().ReturnToMainMenu();
            App.RunFor(0.2f);

            VSDashboardLogging logs = App.Find<VSDashboardLogging>();
            // Logs from a worker thread with a 5 s limit: if leaving mid-send kept the log held,
            // Log would block and Wait would return false instead of hanging the test.
            Assert.True(Task.Run(() => logs.Log(VSDashboardLogging.eSeverity.eInformation, "Still logging")).Wait(5000));
        }

        [Fact]
        public void LogFetchFromTheDashboardCompletesAndLoggingDisabledStopsIt()
        {
            Connect();
            // The folder where the dashboard puts the device logs it fetches.
            string sLogs = App.Find<ApogeeComms>().GetLogLocation();

            // Raising the flag requests a fetch, and the fetch counts as finished once both flags
            // are clear.
            API_Table.bFetchLog = true;
            Assert.True(App.RunUntil(() => !API_Table.bFetchLog && !API_Table.bIsFetchingLog, 30));
            // The fetched file names must equal the device's log keys, in any order.
            Assert.Equal(m_device.Logs.Keys.Order(), Directory.GetFiles(sLogs).Select(Path.GetFileName).Order());

            // With device logging off, the second fetch must leave the folder empty, so it also
            // removes the files that the first fetch wrote.
            m_device.HandleConsoleLine("set logging off");
            API_Table.bFetchLog = true;
            Assert.True(App.RunUntil(() => !API_Table.bFetchLog && !API_Table.bIsFetchingLog, 30));
            Assert.Empty(Directory.GetFiles(sLogs));
        }
    }
}
