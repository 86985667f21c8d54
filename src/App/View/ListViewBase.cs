/*
 * Base for list rows: UpdateWidget keeps the given model, and Start clears both notify callbacks
 * after the base start.
 */
namespace App.View
{
	using App.Model;

	public abstract class ListViewBase : ViewBase, IListView
	{
		public App.Model.ModelBase model;

		protected ListViewBase()
		{
		}

		public virtual void Start()
		{
			base.Start();
			this.onNotifyStart = null;
			this.onNotifyComplete = null;
		}

		public virtual void UpdateWidget(App.Model.ModelBase model)
		{
			this.model = model;
		}
	}
}
