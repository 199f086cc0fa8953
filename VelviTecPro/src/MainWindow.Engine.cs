using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RalteVia;
using VelviTecPro.Properties;

namespace VelviTecPro
{
    /// <summary>
    /// The macro engine (RunMacros, RunActions) and the remote actions: a server that runs the
    /// actions other stations send, and the client that sends them.
    /// </summary>
    public partial class MainWindow
    {
        #region Macro Engine

        /// <summary>
        /// Runs every action of the defs whose Event equals EventName, ignoring case. Each action
        /// runs here when its RemoteIP is empty, null or 0.0.0.0, and is otherwise sent to every
        /// address RemoteIP resolves to, as runMacro does, as a copy with its parameters resolved here.
        /// </summary>
        private void RunMacros(List<QTPMacroDef> defs, string EventName, string WindowID, string ControlID)
        {
            if (defs == null || defs.Count == 0)
                return;

            // Snapshots: an action may open a template or clear the idle macros being walked.
            foreach (QTPMacroDef macroDef in defs.ToList())
            {
                if (macroDef == null || macroDef.Actions == null ||
                    !string.Equals(macroDef.Event, EventName, StringComparison.OrdinalIgnoreCase))
                    continue;

                foreach (QTPMacroAction macroAction in macroDef.Actions.ToList())
                {
                    List<QTPMacroAction> macroList = new List<QTPMacroAction>();
                    macroList.Add(macroAction);

                    if (string.IsNullOrEmpty(macroAction.RemoteIP) || macroAction.RemoteIP == "0.0.0.0")
                    {
                        RunActions(macroList, WindowID, ControlID);
                    }
                    else if (string.IsNullOrEmpty(macroAction.RemotePort))
                    {
                        ShowMessage("Invalid IP Address or Port");
                    }
                    else
                    {
                        List<string> addresses = ConvertSourceControl(macroAction.RemoteIP);
                        List<QTPMacroAction> resolved = WithResolvedParameters(macroAction);
                        if (addresses != null && addresses.Count > 0)
                        {
                            foreach (string address in addresses)
                            {
                                ConnectToServer(address, macroAction.RemotePort);
                                SendMessageToServer(resolved, true);
                            }
                        }
                        else if (!macroAction.RemoteIP.StartsWith("=["))
                        {
                            // An unresolved placeholder never sends; anything else is an address.
                            ConnectToServer(macroAction.RemoteIP, macroAction.RemotePort);
                            SendMessageToServer(resolved, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A copy of the action, in a list of one, whose parameters carry this station's values
        /// (ResolveRemoteParameter), so the template's own action resolves again next time.
        /// </summary>
        private List<QTPMacroAction> WithResolvedParameters(QTPMacroAction action)
        {
            List<QTPMacroAction> copy = (List<QTPMacroAction>)DeserializeActions(SerializeActions(new List<QTPMacroAction> { action }));
            for (int i = 0; i < copy[0].Parameters.Count; i++)
                copy[0].Parameters[i] = ResolveRemoteParameter(copy[0].Parameters[i]);
            return copy;
        }

        /// <summary>
        /// Only parameters of the form "name;source" with exactly two parts are rewritten, with
        /// the first value the source resolves to: if ConvertSourceControl("X") returns ["5","7"],
        /// then "Level;X" becomes "Level;5". A source that resolves to nothing keeps its text.
        /// </summary>
        private string ResolveRemoteParameter(string parameter)
        {
            string[] pArray = parameter.Split(';');
            if (pArray.Length != 2)
                return parameter;
            List<string> needToSend = ConvertSourceControl(pArray[1]);
            return needToSend.Count > 0 ? pArray[0] + ";" + needToSend[0] : parameter;
        }

        /// <summary>
        /// Runs each action here, by its name, whatever its RemoteIP says: received actions still
        /// carry the address they were sent to.
        /// </summary>
        private void RunActions(List<QTPMacroAction> actions, string WindowID, string ControlID)
        {
            if (actions == null)
                return;

            foreach (QTPMacroAction action in actions.ToList())
            {
                if (action == null)
                    continue;
                string name = action.Action ?? "";

                // mSelectRow and mScrollToRow compare the upper-cased name, so any case matches.
                switch (name.ToUpper())
                {
                    case "SELECT FIRST ROW":
                    case "SELECT NEXT ROW":
                    case "SELECT PREVIOUS ROW":
                    case "SELECT LAST ROW":
                    case "SELECT ROW NUMBER":
                        mSelectRow(action, WindowID, ControlID);
                        continue;

                    case "SCROLL TO FIRST ROW":
                    case "SCROLL TO NEXT ROW":
                    case "SCROLL TO PREVIOUS ROW":
                    case "SCROLL TO LAST ROW":
                    case "SCROLL TO SELECTED ROW":
                    case "SCROLL TO ROW NUMBER":
                        mScrollToRow(action, WindowID, ControlID);
                        continue;
                }

                switch (name)
                {
                    case "Change Video":
                        mChangeVideo(action, WindowID, ControlID);
                        break;
                    case "Change Text":
                        mChangeText(action, WindowID, ControlID);
                        break;
                    case "Delete Last Char":
                        mDeleteLastChar(action, WindowID, ControlID);
                        break;
                    case "Change Image":
                        mChangeImage(action, WindowID, ControlID);
                        break;
                    case "Change Template":
                        mChangeTemplate(action, WindowID, ControlID);
                        break;
                    case "Change Opacity":
                        mChangeOpacity(action, WindowID, ControlID);
                        break;
                    case "Print Control":
                        mPrintControl(action);
                        break;
                    case "Play Sound":
                        mPlaySound(action);
                        break;

                    case "Reload Page":
                        mReloadPage(action);
                        break;
                    case "Next Page":
                        mNextPage(action);
                        break;
                    case "Previous Page":
                        mPreviousPage(action);
                        break;
                    case "Home Page":
                        mHomePage(action);
                        break;
                    case "Zoom In":
                        mZoomIn(action);
                        break;
                    case "Zoom Out":
                        mZoomOut(action);
                        break;
                    case "Reset Zoom":
                        mResetZoom(action);
                        break;
                    case "Change URL":
                        mChangeURL(action);
                        break;
                    case "Change String":
                        mChangeString(action);
                        break;
                    case "Focus Page":
                        mFocusPage(action);
                        break;

                    case "Clear Idle Macro":
                        mClearIdleMacro();
                        break;

                    case "Start Timer":
                    case "Stop Timer":
                    case "Pause Timer":
                    case "Delete Timer":
                        mAdjustTimer(WindowID, action);
                        break;

                    // "Scroll to Last Row" would be taken by mScrollToRow's SCROLL TO LAST ROW.
                    case "Scroll DataGrid To End":
                        mScrolltoLastRow(WindowID, action);
                        break;
                    case "Set Row Filter":
                        mSetRowFilter(WindowID, action);
                        break;
                    case "Refresh DataView":
                        mRefreshDataView(WindowID, action);
                        break;

                    case "Scroll DataView To First":
                    case "Scroll DataView To Next":
                    case "Scroll DataView To Previous":
                    case "Scroll DataView To Last":
                    case "Select DataView First":
                    case "Select DataView Next":
                    case "Select DataView Previous":
                    case "Select DataView Last":
                    case "Select DataView Index":
                        mSelectDataViewRow(WindowID, action);
                        break;
                    case "Select All DataView Rows":
                    case "Select No DataView Rows":
                        mSelectDataViewRows(WindowID, action);
                        break;

                    case "Move Program":
                        mMoveProgram(action, WindowID, ControlID);
                        break;
                    case "Open Program":
                        mOpenProgram(action);
                        break;
                    case "Activate Program":
                        mActivateProgram(action);
                        break;
                    case "Close Program":
                        mCloseProgram(action);
                        break;
                    case "Maximize Program":
                        mMaximizeProgram(action);
                        break;
                    case "Minimize Program":
                        mMinimizeProgram(action);
                        break;
                    case "Set Active Program":
                        mSetActiveProgram(action);
                        break;
                    case "Clear Active Program":
                        mClearActiveProgram(action);
                        break;

                    case "Select First Item":
                    case "Select Previous Item":
                    case "Select Next Item":
                    case "Select Last Item":
                    case "Select Random Item":
                    case "Refresh DataSource":
                        mFolderDataSourceAction(action, WindowID, ControlID);
                        break;
                    case "Select First CSV Item":
                    case "Select Previous CSV Item":
                    case "Select Next CSV Item":
                    case "Select Last CSV Item":
                    case "Select Random CSV Item":
                    case "Refresh CSV DataSource":
                        mCSVDataSourceAction(action, WindowID, ControlID);
                        break;
                    case "Get Weight":
                        mSerialScaleAction(action, WindowID, ControlID);
                        break;
                    case "Start Clock":
                    case "Stop Clock":
                    case "Pause Clock":
                    case "Next Level":
                    case "Previous Level":
                    case "Restart Level":
                    case "Reset Clock":
                    case "Reconnect Clients":
                    case "Synchronize Clients":
                        mPokerClockAction(action, WindowID, ControlID);
                        break;

                    case "Show Template":
                        mShowTemplate(action);
                        break;

                    default:
                        ShowMessage("Unknown Action : " + name);
                        break;
                }
            }
        }

        /// <summary>
        /// Parameters[0] is the template file (TYPE "Template"), resolved through
        /// ConvertSourceControl; the optional Parameters[1] is the reuse mode, "Do Nothing" or
        /// "Close".
        /// </summary>
        private void mShowTemplate(QTPMacroAction Action)
        {
            string templateName = Action.Parameters[0].Split(';')[1];
            List<string> source = ConvertSourceControl(templateName);
            if (source != null && source.Count > 0 && source[0] != null)
                templateName = source[0];

            string reuseMode = null;
            if (Action.Parameters.Count >= 2)
                reuseMode = Action.Parameters[1].Split(';')[1];

            ShowDefaultTemplateView(ConvertTemplateFolder(templateName), reuseMode);
        }

        #endregion

        #region Remote Actions

        // Wire format, both ways: a 4-byte BitConverter length, then that many bytes of the UTF-8
        // XML of List<QTPMacroAction> (SerializeActions).

        /// <summary>
        /// Listens on Settings.Default.ServerPort on every address of this machine and runs the
        /// actions each message holds on the UI thread. Does nothing if already listening.
        /// </summary>
        private void StartServer()
        {
            if (tcpListener != null)
                return;
            try
            {
                if (Clients == null)
                    Clients = new List<TcpClient>();
                tcpListener = new TcpListener(IPAddress.Any, Settings.Default.ServerPort);
                tcpListener.Start();
                listenThread = new Thread(ListenForClients);
                listenThread.IsBackground = true;
                listenThread.Start(tcpListener);
            }
            catch (Exception ex)
            {
                tcpListener = null;
                listenThread = null;
                ShowMessage("Error Starting Server : " + ex.Message);
            }
        }

        /// <summary>
        /// Stops listening and closes every open connection. Safe when the server is not running.
        /// </summary>
        private void StopServer()
        {
            TcpListener listener = tcpListener;
            tcpListener = null;
            listenThread = null;
            try
            {
                if (listener != null)
                    listener.Stop();
            }
            catch (Exception)
            {
            }

            if (Clients == null)
                return;
            List<TcpClient> open;
            lock (Clients)
            {
                open = Clients.ToList();
                Clients.Clear();
            }
            foreach (TcpClient client in open)
                client.Close();
        }

        private void ListenForClients(object listenerObject)
        {
            TcpListener listener = (TcpListener)listenerObject;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop() ends the wait with an exception: the server was stopped.
                    return;
                }
                lock (Clients)
                    Clients.Add(client);
                Thread clientThread = new Thread(HandleClientComm);
                clientThread.IsBackground = true;
                clientThread.Start(client);
            }
        }

        /// <summary>
        /// Reads messages from one connection until the peer closes it. The receive state is
        /// kept here, per connection. A length below 1 or above maxMessageSize closes it.
        /// </summary>
        private void HandleClientComm(object clientObject)
        {
            TcpClient client = (TcpClient)clientObject;
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] length = new byte[4];
                while (ReadFully(stream, length))
                {
                    int messageSize = BitConverter.ToInt32(length, 0);
                    if (messageSize < 1 || messageSize > maxMessageSize)
                        break;
                    byte[] message = new byte[messageSize];
                    if (!ReadFully(stream, message))
                        break;
                    string xml = UTF8ByteArrayToString(message);
                    Dispatcher.BeginInvoke(new Action(() => RunReceivedActions(xml)));
                }
            }
            catch (Exception)
            {
                // The connection was dropped, or closed by StopServer.
            }
            finally
            {
                lock (Clients)
                    Clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Fills the buffer, reading at most BufferSize bytes at a time. False when the peer
        /// closes first.
        /// </summary>
        private bool ReadFully(NetworkStream stream, byte[] buffer)
        {
            int received = 0;
            while (received < buffer.Length)
            {
                int read = stream.Read(buffer, received, Math.Min(BufferSize, buffer.Length - received));
                if (read == 0)
                    return false;
                received += read;
            }
            return true;
        }

        private void RunReceivedActions(string xml)
        {
            List<QTPMacroAction> actions;
            try
            {
                actions = (List<QTPMacroAction>)DeserializeActions(xml);
            }
            catch (Exception ex)
            {
                ShowMessage("Error Reading Actions : " + ex.Message);
                return;
            }
            RunActions(actions, "1", "0");
        }

        /// <summary>
        /// Connects m_clientSocket to a station's server, closing the previous connection first.
        /// An empty address does nothing; the wait is bounded to a few seconds.
        /// </summary>
        private void ConnectToServer(string address, string port)
        {
            CloseClientSocket();
            if (string.IsNullOrEmpty(address))
                return;

            int portNumber;
            if (!int.TryParse(port, out portNumber) || portNumber < IPEndPoint.MinPort || portNumber > IPEndPoint.MaxPort)
            {
                ShowMessage("Invalid IP Address or Port");
                return;
            }

            Socket socket = null;
            try
            {
                IPAddress ip;
                if (!IPAddress.TryParse(address.Trim(), out ip))
                {
                    IPAddress[] found = Dns.GetHostAddresses(address.Trim());
                    ip = found.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? found.First();
                }
                socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                m_result = socket.BeginConnect(new IPEndPoint(ip, portNumber), null, null);
                if (!m_result.AsyncWaitHandle.WaitOne(5000))
                    throw new TimeoutException("No answer from " + address);
                socket.EndConnect(m_result);
                m_clientSocket = socket;
            }
            catch (Exception ex)
            {
                if (socket != null)
                    socket.Close();
                m_clientSocket = null;
                ShowMessage("Error Connecting to Server " + address + ":" + port + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the actions as one message over the connection ConnectToServer opened; with
        /// close, the connection is closed after sending.
        /// </summary>
        private void SendMessageToServer(List<QTPMacroAction> actions, bool close)
        {
            if (m_clientSocket == null || !m_clientSocket.Connected)
                return;
            try
            {
                byte[] payload = StringToUTF8ByteArray(SerializeActions(actions));
                byte[] message = BitConverter.GetBytes(payload.Length).Concat(payload).ToArray();
                int sent = 0;
                while (sent < message.Length)
                    sent += m_clientSocket.Send(message, sent, message.Length - sent, SocketFlags.None);
            }
            catch (Exception ex)
            {
                ShowMessage("Error Sending Message : " + ex.Message);
            }
            if (close)
                CloseClientSocket();
        }

        private void CloseClientSocket()
        {
            if (m_clientSocket == null)
                return;
            try
            {
                if (m_clientSocket.Connected)
                    m_clientSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            m_clientSocket.Close();
            m_clientSocket = null;
        }

        #endregion
    }
}
