/*
 * Pairs an event name with its attribute dictionary, stored as given without copying.
 */
using System.Collections.Generic;

public class StoredSwrveEvent {
    public string eventName;
    public Dictionary<string, string> attributes;

    public StoredSwrveEvent(string e, Dictionary<string, string> a) {
        eventName = e;
        attributes = a;
    }
}
