// Stand-in for the APOGEE launch monitor (its service that talks to the AID): it announces itself by UDP, takes one
// TCP link at a time and answers the AID's requests from a plain state that only the messages it receives and the
// lines typed on its console change. Loopback addresses only. Also usable in-process: new Device(settings).Start().
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApogeeDevice
{
    public class DeviceSettings
    {
        public string IPAddress = "127.0.0.1";
        public int Port = 2386;
        public string AnnounceIPAddress = "127.0.0.1";
        public int AnnouncePort = 9909;
        public float RebootDelay = 3;
    }

    public class DeviceUnit
    {
        public int iFan1 = 1500;
        public int iFan2 = 1480;
        public float fTemperature1 = 42.5f;
        public float fTemperature2 = 44f;
        public bool bClubCamera = true;
        public bool bBallCamera = true;
        public bool bNeedsRecalibration;
    }

    public class CalibrationSettings
    {
        public int PixelGrayscaleMin = 40;
        public int PixelGrayscaleMax = 220;
        public float DistancePerPixelX = 0.25f;
        public float DistancePerPixelY = 0.25f;
        public float DistancePerPixelXCam1 = 0.25f;
        public float DistancePerPixelYCam1 = 0.25f;
        public float DistancePerPixelXCam0 = 0.3f;
        public float DistancePerPixelYCam0 = 0.3f;
        public float CameraHeight = 30;
        public int AOIStartPoint0X = 100;
        public int AOIStartPoint0Y = 80;
        public int AOIStartPoint1X = 120;
        public int AOIStartPoint1Y = 90;
        public int Gain = 50;
        public int GainCam0 = 45;
    }

    public class Adjustments
    {
        public float ClubSpeedAdjustment = 1;
        public float ClubPathAngleAdjustment;
        public float BallSpeedAdjustment = 1;
        public float LaunchAngleAdjustment;
        public float BackSpinAdjustment;
        public float SideSpinAdjustment;
    }

    public class Shot
    {
        public float BallSpeed = 150;
        public float LaunchAngle = 12;
        public float LaunchDirection = 1.5f;
        public float BackSpin = 2600;
        public float SideSpin = -300;
        public float DecentAngle = 38;
        public float ClubHeadSpeed = 102;
        public float ClubAnglePath = 2;
        public float ClubAngleFace = 1;
        public float AttackAngle = -1.5f;
    }

    public class DeviceState
    {
        public string sHostName = "APOGEE-0001";
        public string sSerialNumber = "AP1-000123";
        public string sVersion = "1.9.0";
        public DeviceUnit Right = new DeviceUnit();
        public DeviceUnit Left = new DeviceUnit();
        public bool bMicOnline = true;
        public bool bLaserOnline = true;
        public bool bRightHanded = true;
        public bool bDualTee;
        public bool bArmed;
        public bool bPutting;
        public bool bInCalibration;
        public bool bPhysicalCameraCalibration;
        public bool bConfigUtility;
        public CalibrationSettings Settings = new CalibrationSettings();
        public Adjustments Adjustments = new Adjustments();
        public Shot BaseShot = new Shot();
        public List<string> lsWiFiProfiles = new List<string> { "HomeNetwork", "RangeGuest" };
        public string sConnectedProfile = "HomeNetwork";
        // how ResetDefaultCalibrationSettings is answered: "ok", "fail" or "silent" (no answer)
        public string sResetAnswer = "ok";
        public WizardState Wizard = new WizardState();
    }

    public partial class Device
    {
        public readonly DeviceSettings Settings;
        public readonly DeviceState State = new DeviceState();

        private readonly Dictionary<string, Action<JObject>> m_handlers = new Dictionary<string, Action<JObject>>();
        private readonly ManualResetEvent m_stop = new ManualResetEvent(false);
        private readonly object m_sendLock = new object();
        private TcpListener m_listener;
        private volatile Socket m_client;
        private DateTime m_dtSilentUntil;

        public Device(DeviceSettings settings)
        {
            Settings = settings;
            Register("Handshake", json => Send("Handshake", new { Authorized = true }));
            Register("Pong", json => { });
            RegisterStatus();
            RegisterCalibration();
            RegisterLogs();
            RegisterFirmware();
        }

        public bool Linked
        {
            get { return m_client != null; }
        }

        public void Register(string sType, Action<JObject> handler)
        {
            m_handlers[sType] = handler;
        }

        public void Start()
        {
            if (!IPAddress.IsLoopback(IPAddress.Parse(Settings.IPAddress)) ||
                !IPAddress.IsLoopback(IPAddress.Parse(Settings.AnnounceIPAddress)))
            {
                throw new ArgumentException("The device stand-in takes loopback addresses only.");
            }
            m_stop.Reset();
            m_listener = new TcpListener(IPAddress.Parse(Settings.IPAddress), Settings.Port);
            m_listener.Start();
            Console.WriteLine("APOGEE stand-in " + State.sHostName + " on " + Settings.IPAddress + ":" + Settings.Port);
            new Thread(Accept) { IsBackground = true }.Start();
            new Thread(Tick) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_stop.Set();
            m_listener?.Stop();
            DropLink();
        }

        public void Reboot()
        {
            m_dtSilentUntil = DateTime.Now.AddSeconds(Settings.RebootDelay);
            DropLink();
        }

        // Sends {"Type":sType, ...body's members} on the link, if there is one.
        public void Send(string sType, object body = null)
        {
            JObject json = body == null ? new JObject() : JObject.FromObject(body);
            json.AddFirst(new JProperty("Type", sType));
            byte[] bytes = Encoding.ASCII.GetBytes(json.ToString(Formatting.None) + "\0");
            lock (m_sendLock)
            {
                try
                {
                    m_client?.Send(bytes);
                }
                catch (Exception)
                {
                }
            }
        }

        public void SendUpdate(string sSubType, object details)
        {
            Send("ApogeeUtilityUpdate", new { SubType = sSubType, Details = details });
        }

        private void DropLink()
        {
            lock (m_sendLock)
            {
                m_client?.Close();
                m_client = null;
            }
        }

        private void Accept()
        {
            while (!m_stop.WaitOne(0))
            {
                Socket client;
                try
                {
                    client = m_listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                if (DateTime.Now < m_dtSilentUntil)
                {
                    client.Close();
                    continue;
                }
                // the newest link wins: a dashboard that starts again replaces its old link
                lock (m_sendLock)
                {
                    m_client?.Close();
                    m_client = client;
                }
                Console.WriteLine("Linked to " + client.RemoteEndPoint);
                new Thread(() => Read(client)) { IsBackground = true }.Start();
            }
        }

        private void Read(Socket client)
        {
            byte[] buffer = new byte[65536];
            MemoryStream message = new MemoryStream();
            try
            {
                int iRead;
                while ((iRead = client.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < iRead; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            message.WriteByte(buffer[i]);
                            continue;
                        }
                        string sMessage = Encoding.ASCII.GetString(message.GetBuffer(), 0, (int)message.Length);
                        message.SetLength(0);
                        if (sMessage.Length > 0)
                        {
                            Dispatch(sMessage);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (m_sendLock)
            {
                if (m_client == client)
                {
                    m_client = null;
                }
            }
            client.Close();
            Console.WriteLine("Link closed");
        }

        private void Dispatch(string sMessage)
        {
            JObject json;
            try
            {
                json = JObject.Parse(sMessage);
            }
            catch (JsonException)
            {
                // not JSON: the base64 data the AID sends after a StartSendZipFile message
                json = new JObject { ["Type"] = "Data", ["Data"] = sMessage };
            }
            string sType = (string)json["Type"];
            Action<JObject> handler;
            if (sType != null && m_handlers.TryGetValue(sType, out handler))
            {
                try
                {
                    lock (State)
                    {
                        handler(json);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Failed to answer " + sType + ": " + e.Message);
                }
            }
            else
            {
                Console.WriteLine("No answer for " + sType);
            }
        }

        // Announces the device every second, and pings the link, unless it is rebooting.
        private void Tick()
        {
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Parse(Settings.IPAddress), 0)))
            {
                do
                {
                    if (DateTime.Now >= m_dtSilentUntil)
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes(new JObject
                        {
                            ["Type"] = "Broadcast",
                            ["IPAddress"] = Settings.IPAddress,
                            ["HostName"] = State.sHostName,
                            ["Port"] = Settings.Port
                        }.ToString(Formatting.None));
                        try
                        {
                            udp.Send(bytes, bytes.Length, Settings.AnnounceIPAddress, Settings.AnnouncePort);
                        }
                        catch (SocketException)
                        {
                        }
                        Send("Ping");
                    }
                }
                while (!m_stop.WaitOne(1000));
            }
        }

        // Console lines: "set <field> <value> [left]", "reset ok|fail|silent", "update ok|fail|miss", "reboot", "state", "quit".
        // Returns false on "quit".
        public bool HandleConsoleLine(string sLine)
        {
            string[] asWords = sLine.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (asWords.Length == 0)
            {
                return true;
            }
            lock (State)
            {
                switch (asWords[0])
                {
                    case "quit":
                        return false;
                    case "state":
                        Console.WriteLine(JsonConvert.SerializeObject(State, Formatting.Indented));
                        return true;
                    case "reboot":
                        Reboot();
                        return true;
                    case "reset":
                        if (asWords.Length == 2 && (asWords[1] == "ok" || asWords[1] == "fail" || asWords[1] == "silent"))
                        {
                            State.sResetAnswer = asWords[1];
                            return true;
                        }
                        break;
                    case "update":
                        if (asWords.Length == 2 && (asWords[1] == "ok" || asWords[1] == "fail" || asWords[1] == "miss"))
                        {
                            sUpdateAnswer = asWords[1];
                            return true;
                        }
                        break;
                    case "set":
                        if (asWords.Length >= 3 && Set(asWords[1], asWords[2], asWords.Length > 3 && asWords[3] == "left"))
                        {
                            PushStatus();
                            return true;
                        }
                        break;
                }
            }
            Console.WriteLine("Lines: set name|serial|version|fan1|fan2|temp1|temp2|clubcam|ballcam|recal|mic|laser|hand|dualtee|armed|logging"
                + "|square|internal|template|tf3|ball|saves|rotation <value> [left], reset ok|fail|silent, update ok|fail|miss, reboot, state, quit");
            return true;
        }

        private bool Set(string sField, string sValue, bool bLeft)
        {
            DeviceUnit unit = bLeft ? State.Left : State.Right;
            bool bOn = sValue == "on" || sValue == "true" || sValue == "right";
            int iValue;
            float fValue;
            switch (sField)
            {
                case "name": State.sHostName = sValue; break;
                case "serial": State.sSerialNumber = sValue; break;
                case "version": State.sVersion = sValue; break;
                case "fan1": if (!int.TryParse(sValue, out iValue)) return false; unit.iFan1 = iValue; break;
                case "fan2": if (!int.TryParse(sValue, out iValue)) return false; unit.iFan2 = iValue; break;
                case "temp1": if (!float.TryParse(sValue, out fValue)) return false; unit.fTemperature1 = fValue; break;
                case "temp2": if (!float.TryParse(sValue, out fValue)) return false; unit.fTemperature2 = fValue; break;
                case "clubcam": unit.bClubCamera = bOn; break;
                case "ballcam": unit.bBallCamera = bOn; break;
                case "recal": unit.bNeedsRecalibration = bOn; break;
                case "mic": State.bMicOnline = bOn; break;
                case "laser": State.bLaserOnline = bOn; break;
                case "hand": State.bRightHanded = bOn; break;
                case "dualtee": State.bDualTee = bOn; break;
                case "armed": State.bArmed = bOn; break;
                case "logging": bLoggingDisabled = !bOn; break;
                default: return SetCalibration(sField, sValue, bOn);
            }
            return true;
        }

        public static int Main(string[] args)
        {
            DeviceSettings settings = new DeviceSettings();
            Device device = new Device(settings);
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    string sValue = i + 1 < args.Length ? args[i + 1] : throw new ArgumentException("No value for " + args[i]);
                    switch (args[i])
                    {
                        case "--ip": settings.IPAddress = sValue; break;
                        case "--port": settings.Port = int.Parse(sValue); break;
                        case "--announce":
                            settings.AnnounceIPAddress = sValue.Split(':')[0];
                            settings.AnnouncePort = int.Parse(sValue.Split(':')[1]);
                            break;
                        case "--name": device.State.sHostName = sValue; break;
                        case "--serial": device.State.sSerialNumber = sValue; break;
                        case "--version": device.State.sVersion = sValue; break;
                        case "--reboot-delay": settings.RebootDelay = float.Parse(sValue); break;
                        default: throw new ArgumentException("Unknown option " + args[i]);
                    }
                }
                device.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("Options: --ip 127.0.0.1 --port 2386 --announce 127.0.0.1:9909 --name APOGEE-0001"
                    + " --serial AP1-000123 --version 1.9.0 --reboot-delay 3");
                return 2;
            }
            string sLine;
            while ((sLine = Console.ReadLine()) != null)
            {
                if (!device.HandleConsoleLine(sLine))
                {
                    device.Stop();
                    return 0;
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
