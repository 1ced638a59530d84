/*
 * Stores a set of integer event ids as a bit field packed into a list of 32-bit ints, loaded from
 * and written back to a string through XmlUtils.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Assets.Scripts.Utils.Common
{
    class EventBitList
    {
        private List<int> lst;

        public EventBitList(string str)
        {
            lst = XmlUtils.ConvertToList(str);
        }

        public void Init(string str)
        {
            lst = XmlUtils.ConvertToList(str);
        }
        

        public void Add( int eventId ) {
            // Id 37 maps to element 37/32 = 1 and bit 37%32 = 5, so the mask is 32.
            int idx = eventId / 32;
            uint flags = (uint)( 1 << ( eventId % 32 ) );
            
            // Grows the list with zero words until index idx exists; bits already set keep their
            // positions.
            for ( int i = lst.Count; i< ( idx + 1) ; ++i ) {
                lst.Add( 0 );
            }
            
            lst[idx] |= (int) flags;
        }
        
        public bool HaveEvent( int eventId ) {
            int idx = eventId / 32;
            uint flags = (uint)( 1 << ( eventId % 32 ) );
            
            // An id beyond the stored words was never added, so it reads as absent without growing
            // the list.
            if ( lst.Count < ( idx + 1) ) {
                return false;
            }
            
            return ( lst[idx] & flags ) == flags;
        }

        public override string ToString()
        {
            return XmlUtils.ConvertToString(lst);
        }

    }
}
