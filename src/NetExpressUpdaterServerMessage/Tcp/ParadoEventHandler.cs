/*
 * Declares the handler signature with a sender and EventArgs for the stopped notification.
 */
using System;
using System.ServiceProcess;

namespace NetExpressUpdaterServerMessage.Tcp
{
    public delegate void ParadoEventHandler(object sender, EventArgs e);
}
