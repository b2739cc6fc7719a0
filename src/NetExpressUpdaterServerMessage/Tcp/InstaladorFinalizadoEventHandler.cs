/*
 * Declares the handler signature for the InstaladorFinalizado event raised by
 * ServidorMensagemFeedback.
 */
using System;
using System.ServiceProcess;

namespace NetExpressUpdaterServerMessage.Tcp
{
    public delegate void InstaladorFinalizadoEventHandler(object sender, EventArgs e);
}
