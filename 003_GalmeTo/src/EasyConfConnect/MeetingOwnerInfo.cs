/*
 * Identifies the system owning a meeting by GUID and name; IsSet is true once the GUID is
 * non-empty.
 */
using System;

namespace EasyConfConnect
{
    public class MeetingOwnerInfo
    {
        public Guid SystemGuid;
        public string SystemName;

        public bool IsSet { get { return SystemGuid != Guid.Empty; } }
    }
}
