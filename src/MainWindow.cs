/*
 * Maps the MainWindow class, through its namespace URI and GUID, onto the same object type that
 * ObjectTypes.MainWindow identifies; the class adds nothing to the base window.
 */
#region Using directives
using System;
using UAManagedCore;
using OpcUa = UAManagedCore.OpcUa;
using FTOptix.HMIProject;
using FTOptix.NativeUI;
using FTOptix.UI;
using FTOptix.OPCUAServer;
using FTOptix.RAEtherNetIP;
using FTOptix.CommunicationDriver;
using FTOptix.CoreBase;
using FTOptix.Core;
using FTOptix.NetLogic;
using FTOptix.Store;
using FTOptix.Alarm;
using FTOptix.SerialPort;
using FTOptix.Modbus;
using FTOptix.SQLiteStore;
using FTOptix.WebUI;
using FTOptix.EventLogger;
using FTOptix.MQTTClient;
using FTOptix.AuditSigning;
#endregion

[MapType(
    NamespaceUri = "Email",
    Guid = "01a7e8933afd7c95fe894b0859308138")]
public class MainWindow : FTOptix.UI.Window
{
}
