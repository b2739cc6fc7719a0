/*
 * Runs a local TCP feedback server, reached through one shared instance, that also validates and
 * launches installers. ExecutarInstalador checks signatures and starts an EXE, MSI or signed
 * component installer. It records progress, close and error notices through the EnviarInformacao
 * helpers. Escutar's loop accepts one request per connection, queues incoming feedback and answers
 * reply requests. Both sides share per-identity queues that callers drain through
 * GetStatusInstalacao and GetMensagemResposta, which return placeholders when nothing is waiting.
 * Parar ends the loop by sending a SHUTDOWN feedback to its own port, after which Escutar releases
 * the port and raises the stopped and installer-finished events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NetExpressUpdaterUtil.Comm.Data;
using NetExpressUpdaterServerMessage.Utils;
using System.Net.Sockets;
using LorneDex.Logger;
using NetExpressUpdaterUtil.Utils;
using System.ServiceProcess;
using NetExpressUpdaterUtil.Log;
using NetExpressUpdaterUtil.Comm;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics;
using System.Threading;
using DranoRen;

namespace NetExpressUpdaterServerMessage.Tcp
{
    /// <summary>
    /// Relies on _listener, _threadEscuta, PortaServidor, Iniciar, OnIniciado and OnParado from
    /// ServidorMensagem; the constructor hands the base Constantes.PortasServidorFeedback.
    /// </summary>
    public class ServidorMensagemFeedback : ServidorMensagem
    {

        /// <summary>
        /// Created lazily by Instance on first read; the constructor is private, so Instance is the
        /// only way to obtain the server.
        /// </summary>
        private static ServidorMensagemFeedback _instance = null;

        /// <summary>
        /// Raised after Escutar leaves its loop, and directly by ExecutarInstalador once an MSI
        /// install has been waited on.
        /// </summary>
        public event InstaladorFinalizadoEventHandler InstaladorFinalizado;

        /// <summary>
        /// Status queues keyed by installer identity; every access locks this dictionary object, a
        /// queue is created on the first enqueue for an identity, and nothing in this class removes
        /// one.
        /// </summary>
        private Dictionary<Int32, Queue<FeedbackObj>> _colecaoFilaStatusInstalacao;

        /// <summary>
        /// Queued replies to messages per identity, with the same locking and lazy creation as the
        /// status queues.
        /// </summary>
        private Dictionary<Int32, Queue<MensagemRespostaObj>> _colecaoFilasMensagemResposta;


        /// <summary>
        /// Returns and removes the oldest queued reply for identity; when no queue exists or it is
        /// empty, it builds a fresh MensagemRespostaObj with ResultadoBotoes IDNONE, so the caller
        /// never receives null.
        /// </summary>
        public MensagemRespostaObj GetMensagemResposta(Int32 identity)
        {
            MensagemRespostaObj msgResposta = null;
            lock (this._colecaoFilasMensagemResposta)
                if (this._colecaoFilasMensagemResposta.Keys.Contains(identity))
                {
                    Queue<MensagemRespostaObj> colFila = this._colecaoFilasMensagemResposta[identity];

                    if (colFila.Count > 0)
                        msgResposta = colFila.Dequeue();
                    else
                    {
                        msgResposta = new MensagemRespostaObj(identity);
                        msgResposta.ResultadoBotoes = MensagemObj.MensagemObjResult.IDNONE;
                    }
                }
                else
                {
                    msgResposta = new MensagemRespostaObj(identity);
                    msgResposta.ResultadoBotoes = MensagemObj.MensagemObjResult.IDNONE;
                }

            return msgResposta;
        }

        /// <summary>
        /// Appends a reply to its identity's queue, creating the queue on first use; replies for
        /// one identity come back out of GetMensagemResposta in the order they were set.
        /// </summary>
        public void SetMensagemResposta(MensagemRespostaObj mensagemResposta)
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "SetMensagemResposta";

            lock (this._colecaoFilasMensagemResposta)
            {
                Queue<MensagemRespostaObj> colFila = null;

                if (this._colecaoFilasMensagemResposta.Keys.Contains(mensagemResposta.Identidade))
                    colFila = this._colecaoFilasMensagemResposta[mensagemResposta.Identidade];
                else
                {
                    log.Log("Adicionando a fila de status de MensagemResposta " + mensagemResposta.Identidade, SLogLevel.DEBUG);
                    colFila = new Queue<MensagemRespostaObj>();
                    this._colecaoFilasMensagemResposta.Add(mensagemResposta.Identidade, colFila);
                }

                colFila.Enqueue(mensagemResposta);
            }
        }

        /// <summary>
        /// Private so only Instance constructs it; both dictionaries start empty.
        /// </summary>
        private ServidorMensagemFeedback() : base(Constantes.PortasServidorFeedback)
        {
            this._colecaoFilaStatusInstalacao = new Dictionary<int, Queue<FeedbackObj>>();
            this._colecaoFilasMensagemResposta = new Dictionary<int, Queue<MensagemRespostaObj>>();
        }

        public static ServidorMensagemFeedback Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ServidorMensagemFeedback();

                return _instance;
            }
        }

        /// <summary>
        /// Dequeues the next status for identity in arrival order; with nothing waiting it returns
        /// a new KEEP_ALIVE feedback for that identity, so a poller can tell "no news" from a real
        /// update without handling null.
        /// </summary>
        public FeedbackObj GetStatusInstalacao(Int32 identity)
        {
            FeedbackObj feedback = null;

            lock(this._colecaoFilaStatusInstalacao)
                if (this._colecaoFilaStatusInstalacao.Keys.Contains(identity))
                {
                    Queue<FeedbackObj> colFila = this._colecaoFilaStatusInstalacao[identity];

                    if (colFila.Count > 0)
                        feedback = colFila.Dequeue();
                    else
                    {
                        feedback = new FeedbackObj(identity);
                        feedback.Tipo = FeedbackObj.TipoAcao.KEEP_ALIVE;
                    }
                }
                else
                {
                    feedback = new FeedbackObj(identity);
                    feedback.Tipo = FeedbackObj.TipoAcao.KEEP_ALIVE;
                }

            return feedback;
        }

        /// <summary>
        /// Used both by the listening loop for feedback received over the socket and by the
        /// EnviarInformacao helpers for notices produced here, so both kinds interleave in one
        /// queue per identity.
        /// </summary>
        public void EnqueueStatusInstalacao(FeedbackObj statusInstalacao)
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "EnqueueStatusInstalacao";

            lock (this._colecaoFilaStatusInstalacao)
            {
                Queue<FeedbackObj> colFila = null;

                if (this._colecaoFilaStatusInstalacao.Keys.Contains(statusInstalacao.Identity))
                    colFila = this._colecaoFilaStatusInstalacao[statusInstalacao.Identity];
                else
                {
                    log.Log("Adicionando a fila de status de instalação " + statusInstalacao.Identity, SLogLevel.DEBUG);
                    colFila = new Queue<FeedbackObj>();
                    this._colecaoFilaStatusInstalacao.Add(statusInstalacao.Identity, colFila);
                }

                colFila.Enqueue(statusInstalacao);
            }
        }

        /// <summary>
        /// Counts pending statuses without removing any; an identity never seen gives 0.
        /// </summary>
        public Int32 GetQuantidadeStatus(Int32 identity)
        {
            lock (this._colecaoFilaStatusInstalacao)
                if (this._colecaoFilaStatusInstalacao.ContainsKey(identity))
                {
                    Queue<FeedbackObj> colFila = this._colecaoFilaStatusInstalacao[identity];

                    if (colFila == null)
                        return 0;

                    return colFila.Count;
                }
                else
                    return 0;
        }

        /// <summary>
        /// Starts the listener, raises the started event, then accepts one connection at a time,
        /// reads a single opcode byte and handles exactly one request before the client is
        /// disposed.
        /// </summary>
        protected override void Escutar()
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "Escutar";
            log.Log("Iniciando a recepção de feedbacks.", SLogLevel.INFO);

            // Only a SHUTDOWN feedback clears this flag; errors on a connection are logged and the
            // loop keeps accepting.
            Boolean isIniciado = true;
            this._listener.Start();

            log.Log("Disparando o evento de início do módulo.", SLogLevel.DEBUG);
            this.OnIniciado(EventArgs.Empty);

            while (isIniciado)
            {
                try
                {
                    Byte[] arrayByteStream;
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();

                        // ReadByte gives -1 when the peer closes without sending anything, which
                        // falls to the default branch and just drops the connection.
                        int opcode = stream.ReadByte();

                        switch (opcode)
                        {
                            // Keep-alive probe: answered with the single byte RespostaFeedback.OK,
                            // nothing is queued.
                            case 161:
                                {
                                    log.Log("Requisição de keep alive.", SLogLevel.DEBUG);
                                    stream.WriteByte(RespostaFeedback.OK);
                                }
                                break;
                            case 162:
                                {
                                    log.Log("Requisição de feedback.", SLogLevel.DEBUG);
                                    // Feedback request; the cast throws if the received object is
                                    // not a FeedbackObj, which the outer catch logs. Parar sends
                                    // exactly this request to stop the loop.
                                    FeedbackObj feedback = (FeedbackObj)Util.ReceberObjeto(stream);

                                    // PROGRESS, MESSAGE, RUN_PROGRAM and ERROR are queued
                                    // unchanged; any other Tipo, such as CLOSE or KEEP_ALIVE,
                                    // matches no case and is dropped.
                                    switch (feedback.Tipo)
                                    {
                                        case FeedbackObj.TipoAcao.PROGRESS:
                                            log.Log("O feedback é do tipo PROGRESS.", SLogLevel.DEBUG);
                                            this.EnqueueStatusInstalacao(feedback);
                                            break;
                                        case FeedbackObj.TipoAcao.MESSAGE:
                                            log.Log("O feedback é do tipo MESSAGE.", SLogLevel.DEBUG);
                                            this.EnqueueStatusInstalacao(feedback);
                                            break;
                                        case FeedbackObj.TipoAcao.RUN_PROGRAM:
                                            log.Log("O feedback é do tipo RUN_PROGRAM.", SLogLevel.DEBUG);
                                            this.EnqueueStatusInstalacao(feedback);
                                            break;
                                        case FeedbackObj.TipoAcao.ERROR:
                                            log.Log("O feedback é do tipo ERROR.", SLogLevel.DEBUG);
                                            this.EnqueueStatusInstalacao(feedback);
                                            break;
                                        case FeedbackObj.TipoAcao.SHUTDOWN:
                                            log.Log("O feedback é do tipo SHUTDOWN.", SLogLevel.DEBUG);
                                            // The shutdown is queued as KEEP_ALIVE under the
                                            // sender's identity (0 when sent by Parar), and
                                            // clearing isIniciado ends the loop once this
                                            // connection is disposed.
                                            feedback.Tipo = FeedbackObj.TipoAcao.KEEP_ALIVE;
                                            this.EnqueueStatusInstalacao(feedback);
                                            log.Log("Encerrando a recepção de feedbacks.", SLogLevel.DEBUG);
                                            isIniciado = false;
                                            break;
                                    }
                                }
                                break;
                            case 164:
                                {
                                    log.Log("Requisição de resposta a uma mensagem.", SLogLevel.DEBUG);
                                    // Reply request: a 4-byte identity follows the opcode and is
                                    // decoded by BitConverter in the host's byte order; on a
                                    // little-endian host the bytes 07 00 00 00 give identity 7.
                                    arrayByteStream = new Byte[4];
                                    stream.Read(arrayByteStream, 0, 4);
                                    Int32 identity = BitConverter.ToInt32(arrayByteStream, 0);
                                    log.Log("Identidade: " + identity + ".", SLogLevel.DEBUG);
                                    log.Log("Enviando o objeto MensagemResposta.", SLogLevel.DEBUG);
                                    // Always sends an object back: the queued reply for that
                                    // identity or the IDNONE placeholder.
                                    Util.EnviarObjeto(stream, this.GetMensagemResposta(identity));
                                }
                                break;
                            default:
                                log.Log("Requisição não reconhecida.", SLogLevel.DEBUG);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one connection is logged and the loop moves on to the next
                    // connection.
                    log.Log("Erro na recepção de feedbacks", SLogLevel.FATAL, ex);
                }
            }

            // Reached only after a SHUTDOWN feedback: the port is released first, then the stopped
            // event, then InstaladorFinalizado, so handlers of the last event find the listener
            // already closed.
            log.Log("Liberando a porta.", SLogLevel.DEBUG);
            this._listener.Stop();

            log.Log("Disparando o evento de encerramento do módulo.", SLogLevel.DEBUG);
            this.OnParado(EventArgs.Empty);

            log.Log("Disparando o evento de finalização da instalação.", SLogLevel.DEBUG);
            this.OnInstaladorFinalizado(new EventArgs());
        }

        /// <summary>
        /// Kills every running process whose name equals the file name without extension, waiting
        /// up to 10 seconds for each; for "C:\Upd\setup" that is every process named "setup".
        /// </summary>
        private void EncerrarProcessoExistente(string caminhoArquivo)
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "EncerrarProcessoExistente";

            log.Log("Encerrando processo já existente, caso exista.", SLogLevel.DEBUG);
            Process[] arrProcess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(caminhoArquivo) );
            foreach (Process process in arrProcess)
            {
                process.Kill();
                process.WaitForExit(10000);
            }
        }

        /// <summary>
        /// Runs SigVerifier.VerifyData on the installer, then each dependency, then each package,
        /// returning false at the first failure; the notice before each stage is queued at 0%.
        /// </summary>
        private Boolean ValidarAtualizacao(InstallerData iData)
        {
            // Pairs the installer path with the same path minus its extension: "C:\Upd\setup.exe"
            // is checked together with "C:\Upd\setup".
            string arquivoHashAssinatura = new FileInfo(iData.Caminho).Directory.FullName + @"\" + Path.GetFileNameWithoutExtension(iData.Caminho);

            this.EnviarInformacaoProgresso(iData.Identity, "Validando executável...", 0);
            if (!SigVerifier.VerifyData(iData.Caminho, arquivoHashAssinatura))
                return false;

            // Once the installer passes, iData.Caminho becomes that extensionless path, so
            // ExecutarInstalador later launches "C:\Upd\setup"; the directory used below is
            // unchanged.
            iData.Caminho = arquivoHashAssinatura;

            this.EnviarInformacaoProgresso(iData.Identity, "Validando dependências...", 0);
            foreach (UpdateInfo.InfoUrl infoUrl in iData.UpdateInfo.UrlsDepends)
            {
                // Dependencies sit beside the installer, and each name is checked together with
                // its extensionless form.
                string pastaArquivo = new FileInfo(iData.Caminho).Directory.FullName + @"\";
                arquivoHashAssinatura = pastaArquivo + Path.GetFileNameWithoutExtension(infoUrl.Name);

                if (!SigVerifier.VerifyData(pastaArquivo + infoUrl.Name, arquivoHashAssinatura))
                    return false;
            }

            this.EnviarInformacaoProgresso(iData.Identity, "Validando pacotes...", 0);
            foreach (PackageInfo package in iData.UpdateInfo.Packages)
            {
                // Packages are looked up in a Temp subfolder, e.g. "C:\Upd\Temp\pkg.zip" together
                // with "C:\Upd\Temp\pkg".
                string pastaArquivo = new FileInfo(iData.Caminho).Directory.FullName + @"\Temp\";
                arquivoHashAssinatura = pastaArquivo + Path.GetFileNameWithoutExtension(package.Name);

                if (!SigVerifier.VerifyData(pastaArquivo + package.Name, arquivoHashAssinatura))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts the file only when AuthenticodeTools reports it trusted and signed by
        /// Constantes.EditorComponenteSeguranca; the check runs inside an ImpersonateProcessObj
        /// scope, and any exception counts as invalid.
        /// </summary>
        private bool ValidarAssinaturaArquivo(InstallerData iData)
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "ValidarAssinaturaArquivo";

            log.Log("Verificando a assinatura do arquivo '" + iData.Caminho + "'.", SLogLevel.DEBUG);

            Boolean isValid = false;
            using (ImpersonateProcessObj imp = new ImpersonateProcessObj())
            {
                try
                {
                    // && short-circuits, so the editor check runs only for a trusted file.
                    isValid = AuthenticodeTools.IsTrusted(iData.Caminho) && AuthenticodeTools.IsEditor(iData.Caminho, Constantes.EditorComponenteSeguranca);

                    log.Log("Assinatura: " + isValid.ToString(), SLogLevel.DEBUG);
                }
                catch (Exception ex)
                {
                    log.Log("Erro ao verificar a assinatura do arquivo.", SLogLevel.FATAL, ex);
                    return false;
                }
            }
            
            return isValid;
        }
	
        /// <summary>
        /// Every outcome, exceptions included, is reported as queued feedback for iData.Identity
        /// rather than through a return value.
        /// </summary>
        public void ExecutarInstalador(InstallerData iData)
        {
            SLogInfo log = new SLogInfo(NetExpressUpdaterLogger.Instance, this);
            log.Funcao = "ExecutarInstalador";

            log.Log("Executando a instalação.", SLogLevel.INFO);
            try
            {
                // The component installer is only Authenticode-checked and is run with "/silent
                // <identity>", without going through ValidarAtualizacao.
                if (iData.Tipo == InstallerData.ProgramType.ZENLERIA_SIG_RECALL)
                {
                    //Inicio - Atualizacao de Componente de Seguranca do Zenleria
                    this.EnviarInformacaoProgresso(iData.Identity, "Validando o pacote de atualização...", 0);
                    if (this.ValidarAssinaturaArquivo(iData))
                    {
                        using (Process process = new Process())
                        {
                            new Util.FileUnblocker().Unblock(iData.Caminho);

                            process.StartInfo.FileName = iData.Caminho;
				
                            // On Vista or later the runas verb asks for elevation; that verb needs
                            // UseShellExecute true, which is set below.
                            if (Util.IsWinVistaOrHigher())
                                process.StartInfo.Verb = "runas";
				
                            //-- Sinal de evento que indica que o instalador finalizou
                            ManualResetEvent sinalInstaladorFinalizado = new ManualResetEvent(false);

                            //-- Quando necessario passar argumentos
                            process.StartInfo.Arguments = "/silent " + iData.Identity;
                            process.StartInfo.UseShellExecute = true;

                            //-- para acusar o encerramento do instalador
                            process.EnableRaisingEvents = true;

                            // Exited fires only because EnableRaisingEvents is set; the handler
                            // releases the wait below.
                            process.Exited += delegate
                            {
                                //Indica que o evento ocorreu.
                                sinalInstaladorFinalizado.Set();
                            };

                            log.Log("Executando o instalador.", SLogLevel.DEBUG);
                            process.Start();
                            // Waits at most 60 seconds; the CLOSE notice below is queued whether
                            // the installer exited or the wait timed out.
                            sinalInstaladorFinalizado.WaitOne(60000);
                            sinalInstaladorFinalizado.Reset();

                            this.EnviarInformacaoEncerramento(iData.Identity, "Instalação do Componente de Segurança finalizada!");
                        }
                    }
                    else
                        this.EnviarInformacaoEncerramento(iData.Identity, "Instalação do Componente de Segurança não executada!");
                    //Fim - Atualizacao de Componente de Seguranca do Zenleria
                }
                else
                {
                    // Update path: a process left over from an earlier run of this installer is
                    // killed first, and the package is validated before anything starts.
                    this.EnviarInformacaoProgresso(iData.Identity, "Validando o pacote de atualização...", 0);
                    //-- A primeira coisa a ser feita, eh encerrar um processo de atualizacao pendente, caso exista.
                    string atualizacaoJaPendente = new FileInfo(iData.Caminho).Directory.FullName + @"\" + Path.GetFileNameWithoutExtension(iData.Caminho);

                    log.Log("Encerrando uma atualização ainda pendente, caso exista.", SLogLevel.DEBUG);
                    this.EncerrarProcessoExistente(atualizacaoJaPendente);

                    log.Log("Validando o pacote de atualização...", SLogLevel.DEBUG);
                    // ValidarAtualizacao also rewrites iData.Caminho to the extensionless path
                    // launched below.
                    if (this.ValidarAtualizacao(iData))
                    {
                        log.Log("Pacote validado.", SLogLevel.DEBUG);
                        this.EnviarInformacaoProgresso(iData.Identity, "Iniciando a atualização.", 0);
                        using (Process process = new Process())
                        {
                            log.Log("Analisando o tipo de instalador.", SLogLevel.DEBUG);
                            // A type other than EXE or MSI launches nothing and queues no further
                            // notice.
                            if (iData.Tipo == InstallerData.ProgramType.EXE)
                            {
                                log.Log("O instalador é um executável.", SLogLevel.DEBUG);
                                // A progress-reporting installer gets "-identity <n>" appended and
                                // Iniciar is called before launch; in this branch
                                // InstaladorFinalizado comes later from Escutar, once a SHUTDOWN
                                // arrives.
                                if (iData.HasFeedbackProgress)
                                {
                                    log.Log("Iniciando a thread de recepção de feedbacks.", SLogLevel.DEBUG);
                                    iData.Argumentos = iData.Argumentos + " -identity " + iData.Identity;

                                    //-- O servico passa a escutar a porta para recepcao de feedbacks
                                    this.Iniciar();
                                }

                                process.StartInfo.FileName = iData.Caminho;

                                if (Util.IsWinVistaOrHigher())
                                    process.StartInfo.Verb = "runas";

                                process.StartInfo.Arguments = iData.Argumentos;
                                process.StartInfo.UseShellExecute = true;

                                log.Log("Executando o instalador.", SLogLevel.DEBUG);
                                // The EXE is not waited on; the method returns as soon as it
                                // starts.
                                process.Start();
                            }
                            else if (iData.Tipo == InstallerData.ProgramType.MSI)
                            {
                                log.Log("O isntalador é um MSI.", SLogLevel.DEBUG);
                                process.StartInfo.FileName = "msiexec";
                                // The package path is quoted so spaces in it reach msiexec intact.
                                process.StartInfo.Arguments = @"/quiet /package """ + iData.Caminho + @"""";

                                if (Util.IsWinVistaOrHigher())
                                    process.StartInfo.Verb = "runas";

                                process.StartInfo.UseShellExecute = true;

                                log.Log("Executando o instalador.", SLogLevel.DEBUG);
                                process.Start();

                                log.Log("Aguarda o instalador por " + iData.TempoParaEsperar + "s.", SLogLevel.DEBUG);
                                // WaitForExit takes milliseconds, and InstaladorFinalizado is
                                // raised after it returns, whether msiexec finished or the time
                                // ran out.
                                process.WaitForExit(iData.TempoParaEsperar);

                                log.Log("Dispara o evento de finalização do instalador.", SLogLevel.DEBUG);
                                this.OnInstaladorFinalizado(new EventArgs());
                            }
                        }
                    }
                    else
                    {
                        log.Log("Erro na validação do pacote de atualização.", SLogLevel.FATAL);
                        log.Log("Enviando o feedback do erro. Identity: " + iData.Identity, SLogLevel.FATAL);
                        // A failed check on any file gives one generic ERROR feedback; the caller
                        // is not told which file failed.
                        this.EnviarInformacaoErro(iData.Identity, "Pacote de atualização inválido");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in either path becomes an ERROR feedback for the same identity.
                log.Log("Erro na execução do instalador \"" + iData.Caminho + "\".", SLogLevel.FATAL, ex);
                this.EnviarInformacaoErro(iData.Identity, "Erro na execução do instalador");
            }
        }

        /// <summary>
        /// Queues a PROGRESS feedback locally; nothing is written to a socket, and a caller picks
        /// it up through GetStatusInstalacao.
        /// </summary>
        private void EnviarInformacaoProgresso(Int32 identity, String mensagem, Int32 progresso)
        {
            FeedbackObj feedback = new FeedbackObj(identity);
            feedback.Tipo = FeedbackObj.TipoAcao.PROGRESS;
            feedback.Progresso.Mensagem = mensagem;
            feedback.Progresso.Progresso = progresso;

            this.EnqueueStatusInstalacao(feedback);
        }

        /// <summary>
        /// CLOSE notice with progress fixed at 100.
        /// </summary>
        private void EnviarInformacaoEncerramento(Int32 identity, String mensagem)
        {
            FeedbackObj feedback = new FeedbackObj(identity);
            feedback.Tipo = FeedbackObj.TipoAcao.CLOSE;
            feedback.Progresso.Mensagem = mensagem;
            feedback.Progresso.Progresso = 100;

            this.EnqueueStatusInstalacao(feedback);
        }

        /// <summary>
        /// ERROR notice carrying only Erro.Texto.
        /// </summary>
        private void EnviarInformacaoErro(Int32 identity, String texto)
        {
            FeedbackObj feedback = new FeedbackObj(identity);
            feedback.Tipo = FeedbackObj.TipoAcao.ERROR;
            feedback.Erro.Texto = texto;

            this.EnqueueStatusInstalacao(feedback);
        }

        /// <summary>
        /// Runs handlers on the calling thread, which at the end of Escutar is the thread running
        /// that loop.
        /// </summary>
        protected virtual void OnInstaladorFinalizado(EventArgs e)
        {
            if (InstaladorFinalizado != null)
                InstaladorFinalizado(this, e);
        }
        
        public override void Parar()
        {
            // lock(this) makes concurrent Parar calls run one after another.
            lock (this)
            {
                try
                {
                    // With no port set, nothing is sent or joined.
                    if (this.PortaServidor > 0)
                    {
                        TcpClient client = new TcpClient();
                        client.Connect("127.0.0.1", this.PortaServidor);

                        NetworkStream stream = client.GetStream();

                        stream.WriteByte(162);

                        FeedbackObj feedback = new FeedbackObj(0);
                        feedback.Tipo = FeedbackObj.TipoAcao.SHUTDOWN;
                        Byte[] arrayByteStream = Util.ObjectToByteArray(feedback);

                        Byte[] arrayByteSize = BitConverter.GetBytes(arrayByteStream.Length);

                        stream.Write(arrayByteSize, 0, 4);
                        stream.Write(arrayByteStream, 0, arrayByteStream.Length);

                        client.Close();

                        this._threadEscuta.Join();
                    }
                }
                catch (Exception) { }
            }
        }
    }
}
