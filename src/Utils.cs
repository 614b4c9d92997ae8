/*
 * Brings in network, file, hashing and JSON namespaces and declares FlipMode, with two directions:
 * right-to-left and left-to-right.
 */
using System.Net.NetworkInformation;
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Apogee.Comms;
using Apogee.Comms.Messages;
using Newtonsoft.Json;

using File = System.IO.File;

using Debug = UnityEngine.Debug;

public enum FlipMode
{
    RightToLeft,
    LeftToRight
}
