/*
 * Null-object IBrCapabilities: it reports nothing, returning an empty BrJsonObject, null for the
 * phone book, fax and Serio capabilities, and false for DPK, data port and action support. Callers
 * must handle those nulls. Each string getter returns the caller's default unchanged, so
 * getModelName("unknown") gives "unknown".
 */
namespace Norvirex.DataControl
{
	public class BrNullCapabilities : IBrCapabilities
	{
		// json object
		public BrJsonObject toJsonObject()
		{
			return new BrJsonObject();
		}

		public IBrPhoneBookCaps getPhoneBook(BrPhoneBookType phoneBookType)
		{
			return null;
		}

		public IBrFaxCaps getFax()
		{
			return null;
		}

		public IBrSerioCapabilities getSerioCapabilities()
		{
			return null;
		}

		public string getPlatformVersion(string defaultValue)
		{
			return defaultValue;
		}

		public string getModelName(string defaultValue)
		{
			return defaultValue;
		}

		public string getSerialNumber(string defaultValue)
		{
			return defaultValue;
		}

		public string getFirmwareVersion(string defaultValue)
		{
			return defaultValue;
		}

        public bool SupportDPK()
        {
            return false;
        }

        public bool SupportDataPort()
        {
            return false;
        }

        public bool SupportAction()
        {
            return false;
        }

	}
}
