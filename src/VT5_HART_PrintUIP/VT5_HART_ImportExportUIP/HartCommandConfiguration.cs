using System;
using System.Collections.Generic;
using System.Linq;
using uFdiUIP.Core;
using uFdiUIP.Core.Configuration;
using uFdiUIP.Core.DataAccess;
using uFdiUIP.Core.Log;
using uFdiUIP.DataTypes;

namespace VT5_HART_ImportExportUIP
{
    /// <summary>
    /// Hart command configuration: the HartCommand of each configured command, which command
    /// carries each variable for reading and for writing, and the request/reply fields of a
    /// transaction as HartParameters.
    /// </summary>
    public class HartCommandConfiguration
    {
        private IDataSource _DataSource;
        private ILogger _Log;
        private List<Command> _Commands;
        private Dictionary<string, VariableDefinition> _VariableDefinitions;
        private Dictionary<string, HartCommand> _HartCommands = new Dictionary<string, HartCommand>();

        /// <summary>
        /// Initializes a new instance of the <see cref="HartCommandConfiguration"/> class.
        /// </summary>
        public HartCommandConfiguration(IDataSource dataSource, ILogger logger, List<Command> commands, Dictionary<string, VariableDefinition> variableDefinitions, AssemblyPackageInformation assemblyInfo)
        {
            _DataSource = dataSource;
            _Log = logger;
            _Commands = commands;
            _VariableDefinitions = variableDefinitions;
        }

        /// <summary>
        /// Creates a HartCommand for each configured command, keyed by the command name. Commands
        /// whose number doesn't parse are left out.
        /// </summary>
        public bool Initialize()
        {
            _HartCommands.Clear();
            foreach (Command command in _Commands)
            {
                if (command == null || _HartCommands.ContainsKey(GetCommandName(command)))
                {
                    continue;
                }
                HartCommand hartCommand = new HartCommand(_DataSource, command, this, _Log);
                if (!hartCommand.Initialize())
                {
                    _Log.Error(string.Format("HartCommandConfiguration::Initialize:Command {0} is left out, its number is invalid", command.Name));
                    continue;
                }
                _HartCommands.Add(GetCommandName(command), hartCommand);
            }
            return _HartCommands.Count > 0;
        }

        /// <summary>
        /// Gets the command of the name GetCommandNameByItem gives, or null.
        /// </summary>
        public HartCommand GetCommand(string commandName)
        {
            HartCommand command;
            return commandName != null && _HartCommands.TryGetValue(commandName, out command) ? command : null;
        }

        /// <summary>
        /// Name of the first command of the operation whose transactions carry the item: in a
        /// reply for Read, in a request for Write. Empty when no command does.
        /// </summary>
        public string GetCommandNameByItem(string itemName, Operations operation)
        {
            foreach (Command command in _Commands)
            {
                if (command == null || command.Transaction == null || !operation.ToString().Equals(command.Operation, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (Transaction transaction in command.Transaction)
                {
                    bool carried = operation == Operations.Read
                        ? transaction?.Reply?.Params?.Any(P => P.Name == itemName) == true
                        : transaction?.Request?.RequestParams?.Any(P => P.Name == itemName) == true;
                    if (carried)
                    {
                        return GetCommandName(command);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the variable definition of the name, or null.
        /// </summary>
        public VariableDefinition GetVariableDefinition(string name)
        {
            VariableDefinition definition;
            return name != null && _VariableDefinitions.TryGetValue(name, out definition) ? definition : null;
        }

        /// <summary>
        /// The reply fields of the transaction, new HartParameters without values.
        /// </summary>
        public DpiList<Parameter> GetReplyParameters(Transaction transaction)
        {
            DpiList<Parameter> parameters = new DpiList<Parameter>();
            foreach (Param param in transaction?.Reply?.Params ?? new List<Param>())
            {
                parameters.Add(CreateParameter(param.Name, param.DataType, param.Length, param.Position, param.Bitmask, param.ShiftRight, param.ShiftLeft, null, parameters));
            }
            return parameters;
        }

        /// <summary>
        /// The request fields of the transaction, new HartParameters holding their configured
        /// values (null where the configuration gives none).
        /// </summary>
        public DpiList<Parameter> GetRequestParameters(Transaction transaction)
        {
            DpiList<Parameter> parameters = new DpiList<Parameter>();
            foreach (RequestParam param in transaction?.Request?.RequestParams ?? new List<RequestParam>())
            {
                parameters.Add(CreateParameter(param.Name, param.DataType, param.Length, param.Position, param.Bitmask, param.ShiftRight, param.ShiftLeft, param.Value, parameters));
            }
            return parameters;
        }

        /// <summary>
        /// A field without a data type or length takes them from its variable definition. A field
        /// at the position of an earlier one shares that field's bytes: it names it as its process
        /// item, and a Bit field's bit is its right shift.
        /// </summary>
        private HartParameter CreateParameter(string name, string dataType, int length, int position, int bitmask, int shiftRight, int shiftLeft, object value, DpiList<Parameter> previous)
        {
            VariableDefinition definition = GetVariableDefinition(name);
            if (string.IsNullOrEmpty(dataType) && definition != null)
            {
                dataType = definition.DataType;
            }
            if (length <= 0 && definition != null)
            {
                length = definition.Length;
            }
            return new HartParameter(name, dataType, length, _Log)
            {
                Position = position,
                Bitmask = bitmask,
                ShiftRight = shiftRight,
                ShiftLeft = shiftLeft,
                BitPosition = shiftRight,
                Value = value,
                ProcessItemName = previous.FirstOrDefault(P => P.Position == position)?.Name
            };
        }

        private static string GetCommandName(Command command)
        {
            return string.IsNullOrEmpty(command.Name) ? command.Number : command.Name;
        }
    }
}
