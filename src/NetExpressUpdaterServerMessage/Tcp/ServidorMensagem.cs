/*
 * Runs a loopback TCP listener on a background thread as the base for message servers. Starting
 * creates a thread that binds the first free port from the given list, marks the server as started
 * and hands control to the subclass's Escutar loop on that thread. Subclasses supply Escutar and
 * Parar, and OnParado clears the started state so a later start can bind again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LorneDex;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;

namespace NetExpressUpdaterServerMessage.Tcp
{
    public abstract class ServidorMensagem
    {

        #region atributos

        private Boolean _iniciadoFlag = false;

        protected List<int> _portas;

        protected TcpListener _listener = null;

        /// <summary>
        /// Stays -1 until IniciarListener binds a port, then holds that port.
        /// </summary>
        private int _portaServidor = -1;

        protected Thread _threadEscuta = null;

        #endregion        

        #region construtor

        protected ServidorMensagem(List<int> portas)
        {
            _portas = portas;
        }


        protected int PortaServidor { get { return _portaServidor; } }

        #endregion

        #region eventos

        public event IniciadoEventHandler Iniciado;

        public event ParadoEventHandler Parado;

        #endregion

        #region metodos

        public void Iniciar(Boolean aguardar)
        {
            _threadEscuta = new Thread(new ThreadStart(IniciarThread));

            _threadEscuta.Start();

            // Join blocks the caller until Escutar returns on the listening thread.
            if (aguardar)
                _threadEscuta.Join();
           
        }

        public void Iniciar()
        {
            _threadEscuta = new Thread(new ThreadStart(IniciarThread));

            _threadEscuta.Start();
        }

        private void IniciarThread()
        {
            // A server already marked started skips binding, and if no port binds the thread ends
            // without listening.
            if (!_iniciadoFlag && IniciarListener()) 
            {
                _iniciadoFlag = true;
                Escutar();
            }
        }

        abstract protected void Escutar();
        
        public abstract void Parar();
             
        protected Boolean IniciarListener()
        {

            Boolean ret = false;
            // Ports are tried in list order and the first that starts is used. A SocketException,
            // such as a port in use, moves on to the next. With ports 5000 and 5001 and 5000
            // taken, the server listens on 5001; if all fail, this returns false and the port
            // stays -1.
            foreach (int porta in _portas)
            {
                try
                {
                    // A porta para onde sera direcionada a solicitacao do cliente                  
                    IPAddress ipAddr = IPAddress.Parse("127.0.0.1");

                    // Cria um socket listener  
                    _listener = new TcpListener(ipAddr, porta);
                    _listener.Start();
                    ret = true;
                    _portaServidor = porta;
                    break;
                }
                catch (SocketException)
                {

                }
            }

            return ret;

        }

            

        protected virtual void OnIniciado(EventArgs e)
        {
            if (this.Iniciado != null)
                this.Iniciado(this, e);
        }

        protected virtual void OnParado(EventArgs e)
        {
            // Clearing the flag lets a later Iniciar bind and listen again.
            _iniciadoFlag = false;
            if (this.Parado != null)
                this.Parado(this, e);
        }

        public Boolean IsIniciado
        {
            get { return _iniciadoFlag; }
        }

        #endregion

    }
}
