// Stand-in for the Kactus application server, a whole host program that can't be had here:
// it serves IKAcSmovcWCF over net.tcp with plain in-memory data, and prints each call it receives.
// Run it with Mono: mono KactusAppServer.exe PORT USER [USER...]; it stops when its standard input ends.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

using KAcSmovcBD.ServiceReference;

namespace KactusAppServer
{
    class Program
    {
        internal static HashSet<String> Usuarios;

        static void Main(string[] args)
        {
            Usuarios = new HashSet<String>(args.Skip(1));
            String direccion = "net.tcp://localhost:" + args[0] + "/IKAcSmovcWCF";

            ServiceHost host = new ServiceHost(typeof(Servidor));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKAcSmovcWCF), new NetTcpBinding(SecurityMode.None), direccion);
            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }
            host.Description.Behaviors.Add(new FallasConRespuesta());
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);

            Console.In.ReadToEnd();
            host.Abort();
        }
    }

    // Mono's WCF drops [ServiceKnownType] on synchronous operations: add object[] to every serializer.
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    // Mono sends a fault without RelatesTo, so the client never matches it to its call: send it as a reply.
    // Mono also ignores AddressFilterMode.Any: take calls sent through another address, as behind a forwarded port.
    class FallasConRespuesta : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                {
                    endpoint.AddressFilter = new MatchAllMessageFilter();
                }
            }
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class Servidor : IKAcSmovcWCF
    {
        static Dictionary<String, List<object[]>> tablas = new Dictionary<String, List<object[]>>();

        bool logueado;
        object empresa;

        static String Texto(object valor)
        {
            object[] arreglo = valor as object[];
            return arreglo == null ? Convert.ToString(valor) : "[" + String.Join(", ", arreglo.Select(Texto)) + "]";
        }

        void Llamada(String operacion, params object[] argumentos)
        {
            Console.WriteLine(operacion + " " + Texto(argumentos));
            if (!logueado)
            {
                throw new FaultException("No hay una sesion abierta: ingrese primero con ProgramLogin");
            }
        }

        static List<object[]> Tabla(String nombre)
        {
            List<object[]> tabla;
            if (!tablas.TryGetValue(nombre, out tabla))
            {
                tabla = tablas[nombre] = new List<object[]>();
            }
            return tabla;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Texto(pDataIN));
            String usuario = Convert.ToString(pDataIN[0]);
            logueado = Program.Usuarios.Contains(usuario);
            pDataOUT = logueado ? new object[] { usuario } : null;
            pStError = logueado ? "" : "El usuario " + usuario + " no tiene acceso al servidor";
            return logueado ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Llamada("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            lock (tablas)
            {
                Tabla(ProviderName).AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Llamada("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            lock (tablas)
            {
                List<object[]> tabla = Tabla(ProviderName);
                object[] filas = tabla.Take(Count == -1 ? tabla.Count : Count).ToArray<object>();
                RecsOut = filas.Length;
                return filas;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Llamada("AS_DataRequest", ProviderName, Data);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Llamada("AS_GetProviderNames");
            lock (tablas)
            {
                return String.Join(",", tablas.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Llamada("AS_GetParams", ProviderName, OwnerData);
            lock (tablas)
            {
                return Tabla(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Llamada("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            lock (tablas)
            {
                return Tabla(ProviderName).FirstOrDefault(fila => Equals(fila[0], Row));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Llamada("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            object clave = Params;
            lock (tablas)
            {
                Params = Tabla(ProviderName).RemoveAll(fila => Equals(fila[0], clave));
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Llamada("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Llamada("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Llamada("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Llamada("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(codigo => (object)("/kactus/programas/" + codigo + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Llamada("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Llamada("AsignaEmpresa", pDataIN);
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Llamada("EjecutarSQL", pDataIN);
            String sentencia = Convert.ToString(pDataIN[0]);
            pDataOUT = sentencia == "" ? null : new object[] { sentencia };
            pStError = sentencia == "" ? "La sentencia SQL esta vacia" : "";
            return sentencia == "" ? 1 : 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Llamada("Procesar", pDataIn);
            pDataOut = new object[] { empresa }.Concat(pDataIn).ToArray();
            pStError = "";
            return 0;
        }
    }
}
