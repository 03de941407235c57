using Xamarin.Forms;

namespace ZalvaZo.Custom
{
    /// <summary>
    /// Adds nothing to Editor; only the type differs.
    /// </summary>
    public class EditorXF : Editor
    {
    }
}
