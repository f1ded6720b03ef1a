/*
 * Wallet data in one object for Newtonsoft.Json, with DeviceInfo and Account nested as child JSON
 * objects.
 */
using System;
using Newtonsoft.Json;
using TonSdk.Core;

[Serializable]
public class Wallet
{
    [JsonProperty]
    public DeviceInfo device;
    [JsonProperty]
    public string provider;
    [JsonProperty]
    public Account account;
    [JsonProperty]
    public string name;
    [JsonProperty]
    public string appName;
    [JsonProperty]
    public string imageUrl;
    [JsonProperty]
    public string aboutUrl;
    [JsonProperty]
    public string[] platforms;
    [JsonProperty]
    public string jsBridgeKey;
    [JsonProperty]
    public bool injected;
    [JsonProperty]
    public bool embedded;
    [JsonProperty]
    public string bridgeUrl;
    [JsonProperty]
    public string universalLink;
    [JsonProperty]
    public string openMethod;

    /// <summary>
    /// JsonIgnore keeps this out of JSON in both directions, so code must set it after
    /// deserializing.
    /// </summary>
    [JsonIgnore]
    public Address address;
}
