/*
 * Answers a query for the current command of a silviculture hole-marker controller. The device
 * identity from the request is combined with the fixed hole-marker controller type, and the
 * controller is restored from the repository. Its stored command is then mapped back to the
 * hole-marker message shape. A missing controller yields a not-found warning instead of a command.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaMarcadorDeCovas;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaMarcadorDeCovas
{
    internal sealed class ObtendoComandoSilviculturaMarcadorDeCovas : QueryHandler<ObterComandoControlador<ComandoMarcadorDeCovas>, Result<ComandoMarcadorDeCovas, AvisosControlador>>
    {
        /// <summary>
        /// Repository for silviculture controllers. This handler only calls Restaurar, so answering
        /// the query never writes stored state.
        /// </summary>
        readonly RepositorioControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> repositorioControlador;

        public ObtendoComandoSilviculturaMarcadorDeCovas(RepositorioControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> repositorioControlador)
        {
            this.repositorioControlador = repositorioControlador;
        }

        /// <summary>
        /// The identity built from this value is the lookup key, so it decides which stored
        /// controller is restored.
        /// </summary>
        const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.MarcadorDeCovas;

        public async Task<Result<ComandoMarcadorDeCovas, AvisosControlador>> Handle(ObterComandoControlador<ComandoMarcadorDeCovas> request, CancellationToken cancellationToken)
        {
            IdentidadeDispositivoControlando identidadeControlador = new(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador));

            var restaurar = await repositorioControlador.Restaurar(identidadeControlador, cancellationToken).NoSync();

            // A null restore means no controller is stored for that device and type.
            // AvisosControlador.NaoEncontrado is converted implicitly into the warning side of the
            // Result.
            if (restaurar == null)
                return AvisosControlador.NaoEncontrado;

            // The restored aggregate wraps the silviculture command. The adapter maps it to the
            // hole-marker data returned as the successful result.
            return AdaptadorControladorSilvicultura.CriarDadoMarcadorDeCovas(restaurar.Comando.Comando);
        }
    }
}
