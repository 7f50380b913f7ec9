/*
 * Pairs an integer key with a date, with a parameterless constructor for serialization.
 */
using System;

namespace MelraBex
{
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("Key={Key}, Date={Date}")]
	public class UpdateDateTime
	{
		public int Key { get; set; }
		public DateTime Date { get; set; }

		public UpdateDateTime(int k, DateTime v)
		{
			Key = k;
			Date = v;
		}
		public UpdateDateTime()
		{ }
	}
	
}
