/*
 * Plain account data that Newtonsoft.Json maps to JSON keys named after each field.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class Account
{
    [JsonProperty]
    public string address;
    [JsonProperty]
    public string chain;
    [JsonProperty]
    public string walletStateInit;
    [JsonProperty]
    public string publicKey;
}
