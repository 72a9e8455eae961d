using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

public class MirerelSwrve {
    private SwrveComponent swrveComponent;
    private Dictionary<string, Dictionary<string, string>> swrveResources;
    private HashSet<string> swrveRegisteredEvents;
    private bool reloadingData;

    public delegate void UpdatedEventHandler(MirerelSwrve sender);
    public event UpdatedEventHandler OnDataUpdated; 

    public MirerelSwrve(GameObject parentObject, int swrveGameId, string swrveApiKey, bool debug, string languageCode) {
        reloadingData = false;
        swrveComponent = parentObject.AddComponent<SwrveComponent>();
        swrveComponent.ApiKey = swrveApiKey;
		swrveComponent.Config.Language = languageCode;
        swrveComponent.Config.TalkEnabled = true;
        if (debug) {
            swrveComponent.Config.EventsServer = "http://debug.api.swrve.com";
        }
        swrveComponent.Config.AppVersion = SystemShell.GetAppVersion();

        swrveComponent.Init(swrveGameId, swrveApiKey);
        Debug.Log("Swrve User: " + swrveComponent.SDK.UserId);

        // Initialize data and fetch test data
        swrveResources = null;
        swrveRegisteredEvents = new HashSet<string>();
        UpdateTestData();
    }

    public SwrveComponent SwrveComponent {
        get { return swrveComponent; }
    }

    public bool IsDisplayingMessage {
        get { return (swrveComponent != null) ? swrveComponent.SDK.IsMessageDispaying() : false; }
    }

    public void UpdateTestData() {
        // Check A/B test results and apply them both as details to log events and store so data handling 
        // classes can re-apply default values when the data changes.
        swrveComponent.SDK.GetUserResourcesDiff(delegate(Dictionary<string,Dictionary<string,string>> userResourcesDiffNew, 
                                                         Dictionary<string,Dictionary<string,string>> userResourcesDiffOld, 
                                                         string abTestCandidate) {
            if (swrveResources != null) {
                // Allow data classes to be force reloaded before applying test data changes.
                reloadingData = true;
                HashSet<string> reloadedClasses = new HashSet<string>();
                foreach(string key in swrveResources.Keys) {
                    if (key.StartsWith("data.")) {
                        string dataClass = key.Substring(5);
                        int objIndex = dataClass.IndexOf('.');
                        if (objIndex >= 0) {
                            dataClass = dataClass.Substring(0, objIndex);
                        }
                        if (!reloadedClasses.Contains(dataClass)) {
                            reloadedClasses.Add(dataClass);
                            
                            // Find the data class
                            Type dataType = Type.GetType(dataClass);
                            if (dataType != null) {
                                // Get its reload method if available
                                MethodInfo reloadMethod = dataType.GetMethod("reload");
                                if (reloadMethod != null) {
                                    reloadMethod.Invoke(null, new object[0]);
                                }
                            }
                        }
                    }
                }
                reloadingData = false;
            }
            
            // Get the new data
            swrveResources = userResourcesDiffNew;
            
            // Apply it to all data objects
            ApplySwrveDataChanges();

            // Update events server?
            string eventsServer = GetSwrveValue("swrve", "EventsServer");
            if (eventsServer != null && eventsServer != ".") {
                swrveComponent.SDK.ResetEventsServer(eventsServer);
            }
            
            // Signal data updated event
            if (OnDataUpdated != null) { OnDataUpdated(this); }

        }, delegate(Exception e) {
            Debug.LogWarning("Failed to fetch A/B test data: " + e.Message);
        });
    }
    
    public string GetSwrveValue(string resourceName, string attribute) {
        if (swrveResources == null || !swrveResources.ContainsKey(resourceName)) { 
            return null;
        }
        Dictionary<string,string> resourceFields = swrveResources[resourceName];
        if (!resourceFields.ContainsKey(attribute)) {
            return null;
        }
        return resourceFields[attribute];
    }

    public void ApplySwrveDataChanges() {
        HashSet<string> appliedClasses = new HashSet<string>();
        foreach(string key in swrveResources.Keys) {
            if (key.StartsWith("data.")) {
                string dataClass = key.Substring(5);
                int objIndex = dataClass.IndexOf('.');
                if (objIndex >= 0) {
                    dataClass = dataClass.Substring(0, objIndex);
                }
                if (!appliedClasses.Contains(dataClass)) {
                    appliedClasses.Add(dataClass);
                    ApplySwrveDataChanges(dataClass);
                }
            }
        }
    }

    public void ApplySwrveDataChanges(string dataClass) {
        // Find the class
        Type type = Type.GetType(dataClass);
        if (type == null) {
            Debug.LogError("Swrve: Data class \"" + dataClass + "\" doesn't exist.");
            return;
        }

        // Create a dictionary of resource names maped to a list of indexes we've applied to
        Dictionary<string,List<int>> appliedDataSets = new Dictionary<string,List<int>>();
        
        // Apply data to each item
        foreach(string key in swrveResources.Keys) {
            if (key == "data." + dataClass || key.StartsWith("data." + dataClass + ".")) {
                Dictionary<string,string> fields = swrveResources[key];
                
                // Get list of applied indexes
                List<int> appliedIndexes;
                if (!appliedDataSets.TryGetValue(key, out appliedIndexes)) {
                    appliedIndexes = new List<int>();
                    appliedDataSets.Add(key, appliedIndexes);
                }
                
                // Apply each field to the data
                foreach (string attribute in fields.Keys) {
                    string attributeLeft = attribute;
                    Type applyType = type;
                    string value = null;
                    try {
                        // Ignore if we're using the default value
                        value = fields[attributeLeft];
                        if (value == ".") {
                            continue;
                        }
    
                        // See if there's an index defined for this data
                        string fileName = getTagValue(attributeLeft, '(', ')', out attributeLeft);
                        string language = getTagValue(attributeLeft, '<', '>', out attributeLeft);
                        string dataIndex = getTagValue(attributeLeft, '[', ']', out attributeLeft);

                        // Add new value loaded handler and set it to re-apply this on reloads.
                        MethodInfo handlerSetter = type.GetMethod("AddOnLoadHandler");
                        if (handlerSetter != null && !swrveRegisteredEvents.Contains(dataClass)) {
                            handlerSetter.Invoke(null, new object[] { GetType().GetMethod("DataClassLoadHandler"), this });
                            swrveRegisteredEvents.Add(dataClass);
                        }
                        
                        // Lookup whether the file is loaded
                        if (fileName != null) {
                            FieldInfo fileLoaded = type.GetField("__fileLoaded");
                            if (fileLoaded == null) {
                                throw new Exception("Data class is missing the __fileLoaded field");
                            }
                            if (fileName != (string) fileLoaded.GetValue(null)) {
                                continue;
                            }
                        }
                        
                        // Lookup whether the file is loaded for the right language
                        if (language != null) {
                            FieldInfo languageLoaded = type.GetField("__languageLoaded");
                            if (languageLoaded == null) {
                                throw new Exception("Data class is missing the __languageLoaded field");
                            }
                            if (language != (string) languageLoaded.GetValue(null)) {
                                continue;
                            }
                        }
                        
                        // Find the right object and subseqeently set the action required (set or delete).
                        object applyToObject = null;
                        Type subDataType = Type.GetType(dataClass + "+Data");
                        if (subDataType != null) {
                            // We're dealing with sub-data
                            if (dataIndex == null) {
                                throw new Exception("Data index not specified");
                            }
                            
                            // We need to work out what the new index is should the data have changed
                            int swrveIndex = int.Parse(dataIndex);
                            int newIndex = swrveIndex;
                            bool alreadyApplied = false;
                            foreach (int appliedIndex in appliedIndexes) {
                                if (appliedIndex == swrveIndex) {
                                    alreadyApplied = true;
                                    break;
                                } else if (appliedIndex < swrveIndex) {
                                    // One of the indexes we've already applied has suppressed an index before the
                                    // one we're trying to apply to so the index has moved.
                                    newIndex--;
                                }
                            }
                            if (alreadyApplied) {
                                // This index has already been applied but this property still needs setting. Just skip it so it's set in the 
                                // future per the default definition.
                                continue;
                            }
                            
                            if (attributeLeft == "~") {
                                // Find delete method
                                MethodInfo getSubData = type.GetMethod("deleteData");
                                if (getSubData == null) {
                                    throw new Exception("deleteData method not found.");
                                }
                                
                                // Delete
                                getSubData.Invoke(null, new object[] { newIndex });
                                appliedIndexes.Add(swrveIndex);
                                Debug.Log("Deleted " + applyType + "[" + newIndex + "]");
                                continue;
                            }
                            
                            // Find get method
                            MethodInfo getData = type.GetMethod("getData");
                            if (getData == null) {
                                throw new Exception("getData method not found.");
                            }
                            
                            // Fetch data from the index
                            applyToObject = getData.Invoke(null, new object[] { newIndex });
                            if (applyToObject == null) {
                                throw new Exception("getData(" + newIndex + ") failed");
                            }
                            
                            // Setup the correct type for setting the ata
                            applyType = subDataType;
                        }

                        // Finally set the field on the object and report it in the log
                        FieldInfo swrveField = applyType.GetField(attributeLeft);
                        if (swrveField == null) {
                            throw new Exception("Couldn't find field: " + attributeLeft);
                        }
                        swrveField.SetValue(applyToObject, convertToType(value, swrveField.FieldType));                        
                        Debug.Log("Set " + applyType + "." + attributeLeft + " to: " + value);
                        
                    } catch (Exception e) {
                        Debug.LogError("Could not set Swrve data for " + applyType + "." + attributeLeft + ": " + e.Message + "\n" + e.StackTrace);
                    }
                }
            }
        }
    }

    private object convertToType(string value, Type type) {
        if (type.IsArray) {
            string[] oldEntries = value.Split(',');
            Array newMembers = Array.CreateInstance(type.GetElementType(), oldEntries.Length);
            for (int i = 0; i < oldEntries.Length; i++) {
                newMembers.SetValue(convertToType(oldEntries[i], type.GetElementType()), i);
            }
            return newMembers;
        } else if (type.IsEnum) {
            return Enum.Parse(type, value);
        } else {
            switch (type.Name) {
                case "string":
                case "String":
                    return value;
                
                case "float":
                case "double":
                case "Single":
                case "Double":
                    return Convert.ChangeType(Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), type);
                
                case "byte":
                case "short":
                case "int":
                case "long":
                default:
                    return Convert.ChangeType(Int64.Parse(value), type);
            }
        }
    }

    private string getTagValue(string subject, char tagStartChar, char tagEndChar) {
        string tagValueOut;
        return getTagValue(subject, tagStartChar, tagEndChar, out tagValueOut);
    }

    private string getTagValue(string subject, char tagStartChar, char tagEndChar, out string subjectOut) {
        int tagStart = subject.IndexOf(tagStartChar);
        if (tagStart >= 0) {
            int tagEnd = subject.IndexOf(tagEndChar);
            if (tagEnd < 0) {
                throw new Exception("Missing tag close: " + tagEndChar);
            }
            subjectOut = subject.Remove(tagStart, tagEnd - tagStart + 1);
            return subject.Substring(tagStart + 1, tagEnd - (tagStart + 1));
        } else {
            subjectOut = subject;
        }
        return null;
    }

    public void DataClassLoadHandler(string className, string filetag, string languageID) {
        // Can't re-apply defaults from here because it'll cause loops. Instead rely on being able to 
        // apply the new values the next time
        if (!reloadingData) {
            ApplySwrveDataChanges(className);
        }
    }

    public string GetChangedResourceNames() {
        StringBuilder sb = new StringBuilder();
        string comma = string.Empty;
        foreach (string changedKey in swrveResources.Keys) {
            sb.Append(comma);
            sb.Append(changedKey);
            comma = ", ";
        }
        return sb.ToString();
    }
}
