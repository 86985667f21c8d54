using System.Collections;
using System.Collections.Generic;

namespace App.View
{
    /// <summary>
    /// A controller's values by key, and the views that show them. Set stores a value; Notify has
    /// every registered view redraw from the values.
    /// </summary>
    public class Dispatcher
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();
        private List<IView> views = new List<IView>();

        public void Set(string key, object value)
        {
            this.values[key] = value;
        }

        /// <summary>
        /// A missing key gives null.
        /// </summary>
        public object Get(string key)
        {
            object value;
            this.values.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// A missing key, a null value and a value of another type give default(T).
        /// </summary>
        public T Get<T>(string key)
        {
            object value = this.Get(key);
            if (value is T)
            {
                return (T)value;
            }
            return default(T);
        }

        public void Regist(IView view)
        {
            if (!this.views.Contains(view))
            {
                this.views.Add(view);
            }
        }

        public void UnRegist(IView view)
        {
            this.views.Remove(view);
        }

        /// <summary>
        /// Walks a copy, so a view may register or unregister while it redraws.
        /// </summary>
        public void Notify()
        {
            foreach (var view in this.views.ToArray())
            {
                view.OnNotify();
            }
        }

        /// <summary>
        /// Notifies, then waits until every view reports ready.
        /// </summary>
        public IEnumerator NotifyAsync()
        {
            this.Notify();
            while (this.views.Exists(view => !view.IsReady()))
            {
                yield return null;
            }
        }
    }
}
