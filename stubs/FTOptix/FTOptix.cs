// Stand-in for the FT Optix runtime's FTOptix namespaces, which can't be had here: the project's
// model variables, the NetLogic base type and the window type; the other namespaces that the
// NetLogic files name are left empty.
using System;
using System.Collections.Generic;
using UAManagedCore;

namespace FTOptix.HMIProject
{
    public class Project
    {
        private readonly Dictionary<string, IUAVariable> _variables = new Dictionary<string, IUAVariable>();

        public static Project Current { get; } = new Project();

        /// <summary>The model variable at this path, made empty on first use.</summary>
        public IUAVariable GetVariable(string path)
        {
            lock (_variables)
            {
                IUAVariable variable;
                if (!_variables.TryGetValue(path, out variable))
                {
                    variable = new IUAVariable();
                    _variables[path] = variable;
                }
                return variable;
            }
        }
    }
}

namespace FTOptix.NetLogic
{
    public abstract class BaseNetLogic
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExportMethodAttribute : Attribute
    {
    }
}

namespace FTOptix.UI
{
    public class Window
    {
    }
}

namespace FTOptix.NativeUI { }
namespace FTOptix.OPCUAServer { }
namespace FTOptix.RAEtherNetIP { }
namespace FTOptix.CommunicationDriver { }
namespace FTOptix.CoreBase { }
namespace FTOptix.Core { }
namespace FTOptix.Store { }
namespace FTOptix.Alarm { }
namespace FTOptix.SerialPort { }
namespace FTOptix.Modbus { }
namespace FTOptix.SQLiteStore { }
namespace FTOptix.WebUI { }
namespace FTOptix.EventLogger { }
namespace FTOptix.MQTTClient { }
namespace FTOptix.AuditSigning { }
