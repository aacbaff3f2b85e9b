/*
 * Mirrors MailAt and MailExpired into _MailAt and _MailExpired for serialization. The strings are
 * written with a fixed invariant-culture pattern and parsed back with TryParse.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace SelroLin
{
	[Serializable]
	public class sMailData : ISerializationCallbackReceiver
	{
		public int ID;
		public string Title;
		public int ItemType1, SubType1, ItemCount1;
        public string ItemSrc1;

        public DateTime MailAt
		{
			get; set;
		}
		public DateTime MailExpired
		{
			get; set;
		}
		public string _MailAt;
		public string _MailExpired;

		public void OnBeforeSerialize()
		{
			_MailAt = MailAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			_MailExpired = MailExpired.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public void OnAfterDeserialize()
		{
			// An empty string, or one that fails to parse, leaves the DateTime property unchanged:
			// DateTime.MinValue on a new object.
			if (!string.IsNullOrEmpty(_MailAt))
			{
				DateTime cur = new DateTime();
				if (DateTime.TryParse(_MailAt, CultureInfo.InvariantCulture, DateTimeStyles.None, out cur))
				{
					MailAt = cur;
				}
			}
			if (!string.IsNullOrEmpty(_MailExpired))
			{
				DateTime cur = new DateTime();
				if (DateTime.TryParse(_MailExpired, CultureInfo.InvariantCulture, DateTimeStyles.None, out cur))
				{
					MailExpired = cur;
				}
			}
		}
	}

}
