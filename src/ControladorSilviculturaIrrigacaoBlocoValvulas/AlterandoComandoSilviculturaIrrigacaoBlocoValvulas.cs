/*
 * Handles a request to change the command of an irrigation valve-block controller in the
 * silviculture application. The request's device identity is paired with a fixed controller-type
 * identity. The command is converted to the domain model and handed to the controller service. The
 * domain event that comes back decides whether a change event is published and which warnings are
 * returned to the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaIrrigacaoBlocoValvulas;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaIrrigacaoBlocoValvulas
{
    internal sealed class AlterandoComandoSilviculturaIrrigacaoBlocoValvulas : CommandHandler<AlterarComandoControlador<ComandoIrrigacaoBlocoDeValvulas>, AvisosControlador>
    {
        /// <summary>
        /// Shared silviculture controller service. This handler uses only its AlterarComando
        /// operation, which returns a domain event describing the outcome of the change.
        /// </summary>
        readonly ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servicoControlador;

        public AlterandoComandoSilviculturaIrrigacaoBlocoValvulas(ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
        }

        /// <summary>
        /// Fixed controller type for this handler. It is narrowed to a byte and combined with the
        /// silviculture application type to form the controller-type identity.
        /// </summary>
        const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas;

        public async Task<AvisosControlador> Handle(AlterarComandoControlador<ComandoIrrigacaoBlocoDeValvulas> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // Combines the requesting device with the silviculture application and the valve-block
            // type. The query handler for hole-marker controllers builds the same kind of key to
            // restore a controller.
            IdentidadeDispositivoControlando identidadeDispositivoControlando = new(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador));

            DomainEvent eventoDominio = await servicoControlador.AlterarComando(identidadeDispositivoControlando, AdaptadorControladorSilvicultura.CriarModelo(request.Comando), cancellationToken).NoSync();

            // object.Equals does not throw on a null event and treats it as not matching. Only the
            // exact Corretamente outcome publishes an event, and any other outcome is only
            // reported back as warnings.
            if (object.Equals(eventoDominio, AlteracaoRealizada.Corretamente))
            {
                // The event carries the request's original command, not the converted domain
                // model, so subscribers receive the same shape the caller sent.
                var evento = new ComandoControladorAlterado<ComandoIrrigacaoBlocoDeValvulas>(identidadeDispositivoControlando, request.Comando);

                eventPublisher.Publish(evento);
            }

            // Reached on both success and failure. The adapter turns the domain event into the
            // warnings returned to the caller.
            return AdaptadorControlador.CriarAvisosControlador(eventoDominio);
        }
    }
}
