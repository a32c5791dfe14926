// Stand-in for Crestron's driver SDK and SIMPL#, which no registry serves: only the types and members this project calls.
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK
{
    // What the host hands a new extension
    public class DriverControllerCreationArgs { }
    public class DriverImplementationResources { }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    // A value the host applies to a configuration item
    public struct DriverEntityValue
    {
        public readonly object Value;
        public DriverEntityValue(object value) { Value = value; }
    }
}

namespace Crestron.DeviceDrivers.EntityModel
{
    // The entity the host shows; the host listens for DefinitionChanged to read it again
    public class DriverEntity
    {
        public event EventHandler DefinitionChanged;
        protected void RaiseDefinitionChangedEvent() => DefinitionChanged?.Invoke(this, EventArgs.Empty);
    }

    // Item ID to message, as the host shows them
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors) { }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class ConfigurationItem
    {
        public string Id, Label, Description;
        public object Default;
        public bool Required, Hidden;
        public long Min, Max;
    }

    public class ConfigurationDefinition { public readonly List<ConfigurationItem> Items = new List<ConfigurationItem>(); }

    public class ConfigurationArgs { public readonly ConfigurationDefinition Definition = new ConfigurationDefinition(); }

    public class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { WizardForward, SaveDataSubmitStep }
    }

    // The host applies a step through it; it calls the function it was given
    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        public delegate ConfigurationItemErrors ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
        public delegate void SetTransportImplementationFunc(object transport);

        public readonly ConfigurationArgs Args;
        private readonly ApplyConfigurationItemValuesFunc apply;

        public DelegateDataDrivenConfigurationController(ConfigurationArgs args, ApplyConfigurationItemValuesFunc apply, SetTransportImplementationFunc setTransport, Action dispose)
        {
            Args = args;
            this.apply = apply;
        }

        public ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) => apply(action, stepId, values);
    }
}

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string s) => Console.WriteLine(s);
    }
}
