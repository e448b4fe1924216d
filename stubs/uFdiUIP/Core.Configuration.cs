// Stand-in for the maker's configuration model (namespace uFdiUIP.Core.Configuration): configuration elements read from
// a package's XML, each XML attribute bound to the property that carries [ConfigXMLField("attribute")].
namespace uFdiUIP.Core.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>Binds an XML attribute of a configuration element to the property it marks.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigXMLFieldAttribute : Attribute
    {
        public ConfigXMLFieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public interface IConfigurationElement
    {
        string Name { get; set; }
        ReadOnlyCollection<IConfigurationElement> Children { get; }
        IConfigurationElement Parent { get; set; }
    }

    [Serializable]
    public class ConfigurationElement : IConfigurationElement
    {
        private readonly List<IConfigurationElement> _Children = new List<IConfigurationElement>();

        [ConfigXMLField("name")]
        public string Name { get; set; }

        [ConfigXMLField("label")]
        public string Label { get; set; }

        /// <summary>Full name of the class an element is created as (operations, mediators, pages, data items).</summary>
        [ConfigXMLField("type")]
        public string Type { get; set; }

        public ReadOnlyCollection<IConfigurationElement> Children { get { return _Children.AsReadOnly(); } }

        public IConfigurationElement Parent { get; set; }

        /// <summary>The first child with the name, or null.</summary>
        public IConfigurationElement GetElement(string name)
        {
            return _Children.FirstOrDefault(c => c != null && c.Name == name);
        }

        public bool ContainsElement(string name)
        {
            return GetElement(name) != null;
        }

        public void Add(IConfigurationElement element)
        {
            element.Parent = this;
            _Children.Add(element);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A variable with a fixed unit: it is never subscribed.</summary>
    public class FixedUnitVariableDefinition : VariableDefinition
    {
        public FixedUnitVariableDefinition()
        {
            TypeOf = "FixedUnitVariable";
        }
    }

    /// <summary>A variable of the device description (DD) rather than of the package.</summary>
    public class DDVariableDefinition : VariableDefinition
    {
    }

    /// <summary>A validator of a variable's value, created by type name.</summary>
    [Serializable]
    public class ValidatorDefinition : ConfigurationElement
    {
    }

    /// <summary>A named setting of a variable, e.g. its "Unit".</summary>
    [Serializable]
    public class PropertyDefinition : ConfigurationElement
    {
        [ConfigXMLField("value")]
        public string Value { get; set; }
    }

    /// <summary>An entry of a menu: the widget it launches, or a group of entries.</summary>
    [Serializable]
    public class MenuItemDefinition : ConfigurationElement
    {
        [ConfigXMLField("widget")]
        public string Widget { get; set; }

        [ConfigXMLField("mode")]
        public string Mode { get; set; }
    }

    /// <summary>Items read every publishing interval (milliseconds) while a widget is active.</summary>
    [Serializable]
    public class SubscriptionDefinition : ConfigurationElement
    {
        public SubscriptionDefinition()
        {
            Priority = "Normal";
        }

        [ConfigXMLField("publishingInterval")]
        public float PublishingInterval { get; set; }

        [ConfigXMLField("priority")]
        public string Priority { get; set; }
    }

    /// <summary>DD items read while a widget is active.</summary>
    [Serializable]
    public class DDSubscriptionDefinition : ConfigurationElement
    {
    }

    /// <summary>One operation of an event, created by type name.</summary>
    [Serializable]
    public class OperationDefinition : ConfigurationElement
    {
        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }
}
