// Stand-in for the SolidWorks published-interfaces interop (SolidWorks.Interop.swpublished) and the SolidWorksTools.File helper assembly.
namespace SolidWorks.Interop.swpublished
{
    /// <summary>What an add-in implements; the host calls ConnectToSW on load and DisconnectFromSW on unload.</summary>
    public interface ISwAddin
    {
        bool ConnectToSW(object ThisSW, int Cookie);
        bool DisconnectFromSW();
    }
}

namespace SolidWorksTools.File
{
    /// <summary>Bitmap helper of the host's tools assembly; kept only so the namespace exists. Nothing is written.</summary>
    public class BitmapHandler : System.IDisposable
    {
        public string CreateFileFromResourceBitmap(string fileName, System.Reflection.Assembly assembly) => fileName;
        public void Dispose() { }
    }
}
