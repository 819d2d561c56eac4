/*
 * Answers a query for the current command of a forestry controller of the subsolagem type on one
 * device. It builds the controlling-device identity from the requested device and the handler's
 * fixed controller type. It then restores that controller from the repository and converts the
 * stored command into ComandoSubsolagem data. When nothing is restored, the result carries the
 * SemAlteracoesPossiveis warning instead. The handler only reads, so it publishes no events.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using static Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador.IdentidadeTipoControladorSilvicultura;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSubsolagem;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSubsolagem
{
    internal sealed class ObtendoComandoSilviculturaSubsolagem : QueryHandler<ObterComandoControlador<ComandoSubsolagem>, Result<ComandoSubsolagem, AvisosControlador>>
    {
        /// <summary>
        /// Fixed controller type. It is cast to byte in Handle to select subsolagem controllers
        /// under the Silvicultura application type.
        /// </summary>
        private const Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador.IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = Subsolagem;
        /// <summary>
        /// Repository over the silvicultura type set. Here it is only used to restore a controller
        /// by identity.
        /// </summary>
        private readonly RepositorioControlador<Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
            ComandoSilvicultura> repositorioControlador;

        public ObtendoComandoSilviculturaSubsolagem(RepositorioControlador<Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
            Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
            ComandoSilvicultura> repositorioControlador)
        {
            this.repositorioControlador = repositorioControlador;
        }
        public async Task<Result<ComandoSubsolagem, AvisosControlador>> Handle(ObterComandoControlador<ComandoSubsolagem> request, CancellationToken cancellationToken)
        {
            // The identity must match how the controller was stored, meaning the same device plus
            // Silvicultura and Subsolagem, or the lookup finds nothing.
            IdentidadeDispositivoControlando identidade = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador));
            var controlador = await repositorioControlador.Restaurar(identidade, cancellationToken).NoSync();
            // A null result means no controller exists for this device and type.
            if (controlador == null)
            {
                // The Result return type lets a warning stand in place of the command data.
                return AvisosControlador.SemAlteracoesPossiveis;
            }
            // The adapter maps the nested stored silvicultura command into the subsolagem-specific
            // data returned to the caller.
            return AdaptadorControladorSilvicultura.CriarDadoSubsolagem(controlador.Comando.Comando);
        }
    }
}
