/*
 * Handles a request to change the command of a forestry controller of the sensor-de-muda type on
 * one device. It builds the controlling-device identity from the device in the request and this
 * handler's fixed controller type. It then hands the command's model to the controller service. A
 * change event is published only when the service reports that the change was made correctly. In
 * every case, the event the service returns is converted into the AvisosControlador sent back to
 * the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using static Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador.IdentidadeTipoControladorSilvicultura;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSensorDeMuda;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSensorDeMuda
{
    internal sealed class AlterandoComandoSilviculturaSensorDeMuda : CommandHandler<
        AlterarComandoControlador<ComandoSensorDeMuda>,
        AvisosControlador>
    {
        /// <summary>
        /// Fixed controller type for this handler. Handle casts it to byte and pairs it with the
        /// Silvicultura application type, so the handler only ever addresses sensor-de-muda
        /// controllers.
        /// </summary>
        private const Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador.IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = SensorDeMuda;

        /// <summary>
        /// Controller service over the silvicultura sensor, alarm, indicator and command types.
        /// AlterarComando applies the change and reports the outcome as a DomainEvent rather than
        /// throwing.
        /// </summary>
        private readonly ServicoControlador<
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
            ComandoSilvicultura> servicoControlador;

        public AlterandoComandoSilviculturaSensorDeMuda(ServicoControlador<
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
            ComandoSilvicultura> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
        }

        public async Task<AvisosControlador> Handle(AlterarComandoControlador<ComandoSensorDeMuda> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // The same device under another controller type gives a different identity, so the
            // byte cast of the constant decides which controller is changed.
            IdentidadeDispositivoControlando identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador));
            
            // The service receives the model built by CriarModelo, not the request's message type.
            DomainEvent aviso = await servicoControlador.AlterarComando(identidadeDispositivoControlando, request.Comando.CriarModelo(), cancellationToken).NoSync();
            // object.Equals also copes with a null aviso. Any outcome other than
            // AlteracaoRealizada.Corretamente skips publishing, so subscribers only see changes
            // that actually took effect.
            if (object.Equals(aviso, AlteracaoRealizada.Corretamente))
            {
                // The event carries the message-level command from the request, not the model
                // passed to the service.
                ComandoControladorAlterado<ComandoSensorDeMuda> eventoAlteracao = new(identidadeDispositivoControlando, request.Comando);
                eventPublisher.Publish(eventoAlteracao);
            }
            // Success and rejection both reach the caller through the same conversion of the
            // service's event.
            return aviso.CriarAvisosControlador();
        }
    }
}
