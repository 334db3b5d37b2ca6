/*
 * Serializable holder of the server endpoint setting, which defaults to "prod".
 */
using System;
using UnityEngine;

[Serializable]
public class ConfigurationDataModel
{
    public string ServerEndpoint = "prod";
}
