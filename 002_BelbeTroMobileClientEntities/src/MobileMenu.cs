/*
 * Describes a menu as a tree, where each item can hold its own child list of items.
 */
using System.Collections.Generic;

namespace BelbeTro.MobileClient.Entities {
    public class MobileMenu {
        public List<MobileMenuItems> MenuItems { get; set; }
    }

    public class MobileMenuItems {
        public int MenuId { get; set; }
        public string AppLink { get; set; }
        public int AccessLevel { get; set; }
        /// <summary>
        /// ParentId, HasChildren and Depth are stored apart from ChildItems, so nothing here keeps
        /// them consistent with the actual child list.
        /// </summary>
        public int? ParentId { get; set; }
        public bool HasChildren { get; set; }
        public string Name { get; set; }
        public string LangPack { get; set; }
        public int Depth { get; set; }
        public List<MobileMenuItems> ChildItems { get; set; }
    }
}
