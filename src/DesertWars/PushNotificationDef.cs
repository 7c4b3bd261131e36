/*
 * Serializable data record for a notification: id, caption, description, integer priority and an
 * exclusivity flag.
 */
using System;

namespace DesertWars
{
    [Serializable]
    public class PushNotificationDef
    {
        public string Id;
        public string Caption;
        public string Description;
        public int Priority;
        public bool IsExclusive;
    }
}
