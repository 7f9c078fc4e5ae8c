/*
 * Declares the contracts a plugin implements. IExtension supplies a map from view names to
 * "Controller_Action" strings, which HtmlHelperExtension renders. It also supplies a
 * PostControllerAction pair, with the action first and the controller second.
 */
using System.Collections.Generic;

namespace Jalnorel.Sdk
{
    public interface IModification
    {
        JALNOREL.Common.Models.ViewModels.JSonObject ToJsonObject();
    }
}

namespace Jalnorel.Sdk.Plugin
{
    public interface IExtension
    {
        string PluginName { get; }
        string Name { get; }
        /// <summary>
        /// Keys are view names; values must contain '_' with the controller before it and the
        /// action after it.
        /// </summary>
        Dictionary<string, string> PointList { get; }
        KeyValuePair<string, string> PostControllerAction { get; }

    }

    public interface IPlugin
    {
        string Name { get; }
        string MenuItemName { get; }
        bool IsMenuItem { get; }
        string DefaultController { get; }
        string DefaultAction { get; }
        List<string> ExtensionPoints { get; }

    }

}
