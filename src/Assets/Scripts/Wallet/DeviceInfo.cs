/*
 * Plain device data mapped by field name; features is object[], so each entry can hold any JSON
 * value.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class DeviceInfo
{
    [JsonProperty]
    public string platform;
    [JsonProperty]
    public string appName;
    [JsonProperty]
    public string appVersion;
    [JsonProperty]
    public int maxProtocolVersion;
    [JsonProperty]
    public object[] features;
}
