/*
 * Turns key presses into edits of the inherited TextValue string. Back removes the last character,
 * and other keys append text. Return hands the current text to OnText subscribers without changing
 * it. Subscriptions are swapped in with a compare-exchange loop, so concurrent add/remove calls
 * don't lose handlers. Dispose drops all subscribers before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
    public class TextInputAdapter : BaseTextObjPropertyAdapter,
		IKeyboardConsumer,
		ITextEventProvider,
		IDisposable
	{
		TextEvent ce;
		public TextInputAdapter()
		{
		}
		public void ConsumeKey(Keys key)
		{           
            // The default text to append is the key's enum name, e.g. Keys.A appends "A".
            String c = key.ToString();
            String str = TextValue;
			switch (key)
			{
                case Keys.Back:
					c = null;
					if (str.Length > 0)
					{
                        str = str.Substring(0, str.Length - 1);
					}
					break;
				case Keys.Space:
					c = " ";
					break;
				case Keys.Return:
					if (ce != null)
					{
						ce(this, str);
					}
					// Returning here skips the TextValue write, so Return never alters the text.
					return;
				default:
					// Keys.D0 to D9 have codes 48-57, e.g. Keys.D7 (55) appends "7" rather than
					// its name "D7".
					if ((int)key >= 48 && (int)key <= 57)
					{
                        c = ((int)key - 48).ToString();
					}
					break;
            }
            if (c != null)
            {
                str += c;
            }
            TextValue = str;

		}

		public event TextEvent OnText
		{
			add
			{
				TextEvent oldHandler;
				TextEvent newHandler = ce;
				do
				{
					oldHandler = newHandler;
					TextEvent handlers = (TextEvent)Delegate.Combine(oldHandler, value);
					// Retries if another thread replaced ce between the read and the swap.
					newHandler = System.Threading.Interlocked.CompareExchange(
						ref ce, handlers, oldHandler);
				} while (newHandler != oldHandler);
			}
			remove
			{
				TextEvent oldHandler;
				TextEvent newHandler = ce;
				do
				{
					oldHandler = newHandler;
					TextEvent handlers = (TextEvent)Delegate.Remove(oldHandler, value);
					newHandler = System.Threading.Interlocked.CompareExchange(
						ref ce, handlers, oldHandler);
				} while (newHandler != oldHandler);
			}
		}

        public override void Dispose()
        {
            this.ce = null;            
            base.Dispose();
        }
	}
}
