/*
 * Pairs display text with a data object: ToString shows the text, while Equals and GetHashCode go
 * only by the data, so items with equal data match whatever their text, and a plain string matches
 * data equal to it.
 */
using System;

namespace FaxSendUtility
{
	public class ListItemData
	{
		public String Item;
		public Object ItemData;

		public ListItemData(String _item, Object _data)
		{
			Item = _item;
			ItemData = _data;
		}
		 public override String ToString()
		{
			return Item;
		}
        public override int GetHashCode()
        {
            return (ItemData != null) ? ItemData.GetHashCode() : 0;
        }
        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            ListItemData ldata = obj as ListItemData;
            if (ldata != null)
                return Object.Equals(ItemData, ldata.ItemData);
            String text = obj as string;
            if (text != null)
                return ((String)ItemData) == text;
            return false;
        }
	}
}
