using System.Collections.Generic;

namespace Norvirex.DataControl
{
    public enum BrPhoneBookType
    {
        OneTouch,
        SpeedDial,
        Group,
    }

    /// <summary>Where a phone book lives on the device: address_book/dials or /groups, with its type and name query values (null = omitted).</summary>
    public class BrPhoneBook
    {
        public static IDictionary<BrPhoneBookType, BrPhoneBook> PhoneBooks = new Dictionary<BrPhoneBookType, BrPhoneBook>
        {
            { BrPhoneBookType.OneTouch, new BrPhoneBook(false, "one_touch", null) },
            { BrPhoneBookType.SpeedDial, new BrPhoneBook(false, "speed_dial", null) },
            { BrPhoneBookType.Group, new BrPhoneBook(true, null, null) },
        };

        private readonly bool group;
        private readonly string type;
        private readonly string name;

        private BrPhoneBook(bool group, string type, string name)
        {
            this.group = group;
            this.type = type;
            this.name = name;
        }

        public bool isGroup() { return group; }
        public string getType() { return type; }
        public string getName() { return name; }
    }
}
