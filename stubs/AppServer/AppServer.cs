// Stand-in for the Kactus application server (AppServer.exe), which can't be had here. Run under Mono:
// `mono AppServer.exe [port]` serves IAppServerService (the library's own Reference.cs) at
// net.tcp://localhost:PORT/KNmHdisrWCF over one in-memory SQLite database, empty at start. A provider is a table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using AppServerBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServerService : IAppServerService
    {
        private static readonly SqliteConnection db = Open();
        private bool loggedIn;
        private object company;

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        private void CheckLogin()
        {
            if (!loggedIn) throw new FaultException("La sesion no ha ingresado (ProgramLogin)");
        }

        // Runs sql and returns at most max rows (-1: all), each an object[] with NULL as null.
        private static object[] Query(string sql, int max = -1)
        {
            lock (db)
            {
                List<object> rows = new List<object>();
                using (SqliteCommand command = new SqliteCommand(sql, db))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while ((max < 0 || rows.Count < max) && reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return rows.ToArray();
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = null;
            if (user == "")
            {
                pStError = "Usuario vacio: ingreso rechazado";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = null;
            pStError = null;
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0]));
                return 0;
            }
            catch (SqliteException e)
            {
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object[] rows = Query(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                lock (db)
                {
                    using (SqliteCommand command = new SqliteCommand(db))
                    {
                        command.CommandText = "INSERT INTO " + ProviderName + " VALUES ("
                            + string.Join(",", row.Select((v, i) => "@p" + i)) + ")";
                        for (int i = 0; i < row.Length; i++) command.Parameters.AddWithValue("@p" + i, row[i]);
                        try { command.ExecuteNonQuery(); }
                        catch (SqliteException e) { errors.Add(e.Message); }
                    }
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            Query(CommandText);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand("SELECT * FROM " + ProviderName + " LIMIT 0", db))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    return Enumerable.Range(0, reader.FieldCount).Select(i => (object)reader.GetName(i)).ToArray();
                }
            }
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(r => ((object[])r)[0]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, code + ".exe")).ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            company = pDataIN[0];
            Console.WriteLine("AsignaEmpresa: " + company);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }
    }

    // Mono drops [ServiceKnownType] on synchronous operations: give the serializers object[] here.
    class KnownArraysBehavior : DataContractSerializerOperationBehavior
    {
        public KnownArraysBehavior(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono's own faults never reach a .NET client: build the fault, related to the request, here.
    class FaultBehavior : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageFault messageFault = MessageFault.CreateFault(FaultCode.CreateReceiverFaultCode("Error", "http://kactus"), error.Message);
            fault = Message.CreateMessage(version, messageFault, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "8733";
            ServiceHost host = new ServiceHost(typeof(AppServerService), new Uri("net.tcp://localhost:" + port));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "KNmHdisrWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArraysBehavior(operation));
            }
            host.Description.Behaviors.Add(new FaultBehavior());
            host.Open();
            Console.WriteLine("AppServer listening at " + endpoint.Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
