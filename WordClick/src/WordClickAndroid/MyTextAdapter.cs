/*
 * Supplies text entries to spinners from a list of strings. Each item's id is its index when it
 * was added. Text is sized in pixels by emSizeM, which MainView.resizeCtrls updates through
 * setEmSize. That update notifies the adapter so the shown rows redraw. getItemText gives an empty
 * string for an out-of-range position, while GetItemId indexes directly and throws instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;
using Android.Views;
using System.Drawing;
using WordClick.Model;

namespace WordClickAndroid
{
	public class MyTextAdapter : BaseAdapter
	{
		Activity activityM;
		List<Item> itemsM = new List<Item>();
		int emSizeM = 10;

		public MyTextAdapter(Activity activity, List<string> texts, int emSize)
		{
			emSizeM = emSize;
			activityM = activity;
			// setStrings clears the list first, so ids start again at 0. For example, ["a", "b"]
			// gives ids 0 and 1.
			setStrings (texts);
		}

		public void setStrings(List<string> texts)
		{
			itemsM.Clear ();
			foreach (var tmpStr in texts)
			{
				itemsM.Add (new Item() {id = itemsM.Count, text = tmpStr});
			}
		}

		public void setEmSize(int emSize)
		{
			emSizeM = emSize;
			NotifyDataSetChanged ();
		}

		public void Clear()
		{
			itemsM.Clear ();
		}

		public void Add(string str)
		{
			itemsM.Add (new Item() {text = str, id = itemsM.Count});
		}

		public override int Count 
	    {
	        get {return itemsM.Count;}
		}
	
	    /// <summary>
	    /// No item object is returned, so callers read an entry's text through getItemText.
	    /// </summary>
	    public override Java.Lang.Object GetItem (int position) 
	    {
	        return null;
	    }

		public string getItemText(int position)
		{
			string str = "";
			if (position >= 0 && position < itemsM.Count) {
				str = itemsM [position].text;
			}
			return str;
		}

	    public override long GetItemId (int position) 
	    {
	        return itemsM [position].id;
	    }

	    public override View GetView(int position, View convertView, ViewGroup parent) 
	    {
			// A recycled convertView still carries the old values, so the text, size, color and
			// gravity are set again on every call.
			var view = convertView ?? activityM.LayoutInflater.Inflate (Resource.Layout.my_text_list_view_entry, parent, false);
			var txtView = view.FindViewById<TextView> (Resource.Id.label_my_text);
			txtView.Text = itemsM[position].text;
			txtView.SetTextSize (Android.Util.ComplexUnitType.Px, emSizeM);
			// Entries turn light gray while the parent spinner is disabled.
			txtView.SetTextColor (parent.Enabled ? Android.Graphics.Color.Black : Android.Graphics.Color.LightGray);
			txtView.Gravity = GravityFlags.Center;
			return view;
	    }

		class Item
		{
			public long id { get; set; }
			public string text { get; set; }
		}
	}
}
