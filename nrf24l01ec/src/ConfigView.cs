using System.Windows.Forms;

namespace nrf24l01ec
{
	/// <summary>
	/// The list of stored configurations, one item per configuration name.
	/// </summary>
	public class ConfigView : System.Windows.Forms.ListView
	{
		/// <summary>
		/// Adds "Config&lt;n&gt;" with the first n whose name is free, selects it and starts
		/// editing its label.
		/// </summary>
		public void NewAutoNameItem()
		{
			int n = 0;
			while (HasItem("Config" + n))
				n++;
			ListViewItem item = Items.Add("Config" + n, 0);
			foreach (ListViewItem selected in SelectedItems)
				selected.Selected = false;
			item.Selected = true;
			item.BeginEdit();
		}

		private bool HasItem(string name)
		{
			foreach (ListViewItem item in Items)
				if (item.Text == name)
					return true;
			return false;
		}

		public void RemoveSelectedItems()
		{
			ListViewItem[] selected = new ListViewItem[SelectedItems.Count];
			SelectedItems.CopyTo(selected, 0);
			foreach (ListViewItem item in selected)
				Items.Remove(item);
		}

		public int SelectedConfig()
		{
			return SelectedIndices[0];
		}
	}
}
