/*
 * Carries a pressed key and the modifier keys held with it as event data; both are set only by the
 * two-argument constructor and cannot change afterwards.
 */
using EventCore;
using System.Windows.Input;

namespace Com.Zenvelin.Events
{
    class KeyDownEventData : EventData
	{
		private readonly ModifierKeys modifierKeys;

		private readonly Key key;

		public ModifierKeys GetModifierKeys
		{
			get
			{
				return this.modifierKeys;
			}
		}

		public Key GetKey
		{
			get
			{
				return this.key;
			}
		}

		public KeyDownEventData()
		{
		}

		public KeyDownEventData(ModifierKeys modifierKeys, Key key)
		{
			this.key = key;
			this.modifierKeys = modifierKeys;
		}
	}
}
