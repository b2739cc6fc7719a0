/*
 * Declares the handler signature with a sender and EventArgs for the installation-completed
 * notification.
 */
using System;
using System.ServiceProcess;

namespace NetExpressUpdaterServerMessage.Tcp
{
    public delegate void InstalacaoConcluidaEventHandler(object sender, EventArgs e);
}
