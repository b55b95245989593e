// Stand-in for the host's list views, login and translation attributes (Soneta.Business.UI,
// Soneta.Business.App, Soneta.Langs). Written from how the add-on uses them.
namespace Soneta.Business.UI
{
    public delegate void CreateViewEventHandler(object sender, CreateViewEventArgs args);

    public class CreateViewEventArgs : System.EventArgs
    {
        public View View { get; set; }
    }

    public class ViewInfo
    {
        public event CreateViewEventHandler CreateView;

        /// <summary>Builds the view as the host does when the list is shown.</summary>
        public View GetView()
        {
            var args = new CreateViewEventArgs();
            this.CreateView?.Invoke(this, args);
            return args.View;
        }
    }
}

namespace Soneta.Business.App
{
    public class Login
    {
    }
}

namespace Soneta.Langs
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public class TranslateIgnoreAttribute : System.Attribute
    {
    }
}
