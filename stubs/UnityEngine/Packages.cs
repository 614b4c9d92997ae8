// Stand-in for the two outside packages src/ calls: Unity's SharpZipLib package (ZipUtility, handing on to
// System.IO.Compression) and the Vimeo Unity SDK's player (it records and prints what it would play).
using System.IO.Compression;
using UnityEngine;

namespace Unity.SharpZipLib.Utils
{
    public static class ZipUtility
    {
        public static void CompressFolderToZip(string outPathname, string password, string folderName)
        {
            ZipFile.CreateFromDirectory(folderName, outPathname);
        }
    }
}

namespace Vimeo.Player
{
    public class VimeoPlayer : MonoBehaviour
    {
        public string vimeoVideoId;
        public string sLoadedVideoId;
        public bool bPlaying;

        public void LoadVideo()
        {
            sLoadedVideoId = vimeoVideoId;
            bPlaying = false;
            Debug.Log("VimeoPlayer: loaded " + sLoadedVideoId);
        }

        public void Play()
        {
            bPlaying = true;
            Debug.Log("VimeoPlayer: playing " + sLoadedVideoId);
        }
    }
}
