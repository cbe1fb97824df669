/*
 * Turns a flat list of bookings into a tree that hierarchical ASP.NET controls can bind to. The
 * constructor indexes the bookings by FragmentID and links each booking whose ParentBookingId
 * names another booking in the list by setting its Parent, which changes the objects passed in.
 * The children are grouped in a lookup, and the rest become the roots. Example: A(F1), B(F2,
 * parent F1) and C(F3, parent F9, not in the list) give the roots A and C, with B under A. Each
 * child level is a new collection that shares the same lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The bookings of an order as a tree for hierarchical controls: a booking whose
    /// ParentBookingId is the FragmentID of another booking of the list is that booking's child
    /// (and gets it as Parent); the others are the roots. Enumerating gives the roots.
    /// </summary>
    public class ServiceBookingInfoCollection : IHierarchicalEnumerable
    {
        private readonly IList<ServiceBookingInfo> _items;
        private readonly ILookup<Guid, ServiceBookingInfo> _children;

        public ServiceBookingInfoCollection(IEnumerable<ServiceBookingInfo> bookings)
        {
            var all = bookings.ToList();
            var byFragment = new Dictionary<Guid, ServiceBookingInfo>();
            // Where is evaluated lazily, so ContainsKey sees the dictionary as it fills; of
            // several bookings with one FragmentID, the first wins.
            foreach (var booking in all.Where(b => !byFragment.ContainsKey(b.FragmentID)))
                byFragment.Add(booking.FragmentID, booking);

            // A booking that names itself as parent is left out, so it stays a root and does not
            // become its own child.
            var children = all.Where(b => b.ParentBookingId != Guid.Empty && b.ParentBookingId != b.FragmentID && byFragment.ContainsKey(b.ParentBookingId)).ToList();
            foreach (var child in children)
                child.Parent = byFragment[child.ParentBookingId];

            _children = children.ToLookup(b => b.ParentBookingId);
            // Except compares by reference, since ServiceBookingInfo does not override Equals. It
            // also returns distinct items, so an instance listed twice appears once.
            _items = all.Except(children).ToList();
        }

        /// <summary>
        /// Used only for child levels: the items are one parent's children, and the lookup is
        /// shared rather than rebuilt.
        /// </summary>
        private ServiceBookingInfoCollection(IList<ServiceBookingInfo> items, ILookup<Guid, ServiceBookingInfo> children)
        {
            _items = items;
            _children = children;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public IHierarchyData GetHierarchyData(object enumeratedItem)
        {
            var booking = enumeratedItem as ServiceBookingInfo;
            return booking == null ? null : new BookingHierarchyData(booking, this);
        }

        private class BookingHierarchyData : IHierarchyData
        {
            private readonly ServiceBookingInfo _booking;
            private readonly ServiceBookingInfoCollection _owner;

            public BookingHierarchyData(ServiceBookingInfo booking, ServiceBookingInfoCollection owner)
            {
                _booking = booking;
                _owner = owner;
            }

            /// <summary>
            /// True when the shared lookup has an entry keyed by this booking's FragmentID.
            /// </summary>
            public bool HasChildren => _owner._children.Contains(_booking.FragmentID);

            public object Item => _booking;

            /// <summary>
            /// Walks up the Parent chain, joining ObjectIDs with "/" from the root down, for
            /// example "rootId/childId".
            /// </summary>
            public string Path => _booking.Parent == null ? _booking.ObjectID.ToString() : new BookingHierarchyData(_booking.Parent, _owner).Path + "/" + _booking.ObjectID;

            public string Type => typeof(ServiceBookingInfo).Name;

            public IHierarchicalEnumerable GetChildren()
            {
                // The lookup returns an empty sequence for a missing key, so a leaf yields an
                // empty collection, never null.
                return new ServiceBookingInfoCollection(_owner._children[_booking.FragmentID].ToList(), _owner._children);
            }

            public IHierarchyData GetParent()
            {
                return _booking.Parent == null ? null : new BookingHierarchyData(_booking.Parent, _owner);
            }
        }
    }
}
