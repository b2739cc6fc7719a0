/*
 * Declares the handler signature with a sender and EventArgs for the started notification.
 */
using System;
using System.ServiceProcess;

namespace NetExpressUpdaterServerMessage.Tcp
{
    public delegate void IniciadoEventHandler(object sender, EventArgs e);
}
