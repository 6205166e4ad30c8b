// Stand-in for the maker's Peru base library (not available here): the base of every native wrapper.
namespace Peru
{
    public class BaseObject : global::System.IDisposable
    {
        protected global::System.IntPtr instance;

        public BaseObject(global::System.IntPtr instance)
        {
            this.instance = instance;
        }

        public global::System.IntPtr Instance { get { return instance; } }

        /// Whether Dispose gives up the native object; wrappers that only borrow a handle clear it.
        public bool OwnsInstance { get; set; } = true;

        public bool IgnoreDefaultDestructorWarnings { get; set; }

        public virtual void Dispose()
        {
            instance = global::System.IntPtr.Zero;
        }
    }
}
