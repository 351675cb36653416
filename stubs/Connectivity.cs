// Replacement for the Plugin.Connectivity plug-in (CrossConnectivity), which no registry here serves.
// This is a stand-in written from the app's calls: the phone's connection comes from the setting
// GALTARO_CONNECTION (wifi | cellular | none, default wifi), and tests switch it through
// CrossConnectivity.Current.Connection. IsRemoteReachable makes a real TCP connection.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<ConnectivityImplementation> _current =
            new Lazy<ConnectivityImplementation>(() => new ConnectivityImplementation());

        /// <summary>
        /// The one shared instance; GALTARO_CONNECTION is read when it is first used.
        /// </summary>
        public static ConnectivityImplementation Current => _current.Value;
    }

    public class ConnectivityImplementation
    {
        ConnectionType? _connection;

        public ConnectivityImplementation()
        {
            _connection = ParseSetting(Environment.GetEnvironmentVariable("GALTARO_CONNECTION"));
        }

        /// <summary>
        /// The phone's connection: WiFi, Cellular, or null for none. Setting a different value
        /// raises ConnectivityChanged and then ConnectivityTypeChanged; setting the same value
        /// raises nothing.
        /// </summary>
        public ConnectionType? Connection
        {
            get { return _connection; }
            set
            {
                if (_connection == value)
                {
                    return;
                }

                _connection = value;

                var connected = IsConnected;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
                ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs
                    {
                        IsConnected = connected,
                        ConnectionTypes = ConnectionTypes
                    });
            }
        }

        public bool IsConnected => _connection != null;

        /// <summary>
        /// Empty when there is no connection, otherwise the single current type.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes
        {
            get
            {
                if (_connection == null)
                {
                    return new ConnectionType[0];
                }

                return new[] { _connection.Value };
            }
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

        /// <summary>
        /// Opens a real TCP connection to host:port and closes it again. False when the phone has
        /// no connection, the name does not resolve, the connection is refused, or msTimeout
        /// milliseconds pass first.
        /// </summary>
        public async Task<bool> IsRemoteReachable(string host, int port, int msTimeout)
        {
            if (!IsConnected || string.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            using (var socket = new Socket(SocketType.Stream, ProtocolType.Tcp))
            using (var cancel = new CancellationTokenSource())
            {
                Task connect;
                try
                {
                    connect = socket.ConnectAsync(new DnsEndPoint(host, port), cancel.Token).AsTask();
                }
                catch (Exception)
                {
                    return false;
                }

                // The name lookup does not always honour the token, so the timeout is also
                // enforced here.
                var finished = await Task.WhenAny(connect, Task.Delay(msTimeout > 0 ? msTimeout : Timeout.Infinite));
                if (finished != connect)
                {
                    cancel.Cancel();
                    _ = connect.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                    return false;
                }

                try
                {
                    await connect;
                    return socket.Connected;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        static ConnectionType? ParseSetting(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return ConnectionType.WiFi;
            }

            switch (value.Trim().ToLowerInvariant())
            {
                case "wifi":
                    return ConnectionType.WiFi;
                case "cellular":
                    return ConnectionType.Cellular;
                case "none":
                    return null;
                default:
                    throw new ArgumentException($"GALTARO_CONNECTION must be wifi, cellular or none, not \"{value}\".");
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }

        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }
}
