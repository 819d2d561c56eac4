/*
 * Answers a query for a device's valve-block irrigation command. It builds the controlling-device
 * identity from the requested device, the silviculture application type and a fixed controller
 * type. It then restores the controller aggregate from the repository and converts the aggregate's
 * stored command through the silviculture adapter. When no aggregate exists, the caller receives a
 * not-found warning in place of a command.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaIrrigacaoBlocoValvulas;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaIrrigacaoBlocoValvulas;

internal sealed class ObtendoComandoSilviculturaIrrigacaoBlocoValvulas
    : Framework.Aplicacao.Messaging.QueryHandler<ObterComandoControlador<ComandoIrrigacaoBlocoDeValvulas>, Result<ComandoIrrigacaoBlocoDeValvulas, AvisosControlador>>
{
    /// <summary>
    /// The controller type is fixed, so this handler finds only aggregates stored under the
    /// valve-block type and never those of other silviculture controllers.
    /// </summary>
    private const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas;
    
    private readonly RepositorioControlador<
        MetasSensorSilvicultura,
        MetasAlarmeSilvicultura,
        MetasIndicadorSilvicultura,
        ParametroTipoAplicacaoSilvicultura,
        IndicadoresSilvicultura,
        SensoresSilvicultura,
        ComandoSilvicultura> repositorioControlador;

    public ObtendoComandoSilviculturaIrrigacaoBlocoValvulas(
        RepositorioControlador<
            MetasSensorSilvicultura,
            MetasAlarmeSilvicultura,
            MetasIndicadorSilvicultura,
            ParametroTipoAplicacaoSilvicultura,
            IndicadoresSilvicultura,
            SensoresSilvicultura,
            ComandoSilvicultura> repositorioControlador)
    {
        this.repositorioControlador = repositorioControlador;
    }

    public async Task<Result<ComandoIrrigacaoBlocoDeValvulas, AvisosControlador>> Handle(
        ObterComandoControlador<ComandoIrrigacaoBlocoDeValvulas> request,
        CancellationToken cancellationToken)
    {
        // The identity pairs the device with a type made of the silviculture application and this
        // controller type, which is narrowed to a byte.
        var identidade = new IdentidadeDispositivoControlando(
            request.IdentidadeDispositivo,
            new(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador)
        );

        var aggregation = await repositorioControlador.Restaurar(identidade, cancellationToken).NoSync();
        // A null result means nothing is stored for that identity. The warning is returned through
        // the Result return type, which must accept it directly.
        if (aggregation == null) {
            return AvisosControlador.ControladorEspecificoNaoEncontrado;
        }

        // The aggregate wraps the command in its own Comando property, so the inner value is what
        // the adapter converts into the response type.
        return AdaptadorControladorSilvicultura.CriarDadoIrrigacaoBlocoValvulas(aggregation.Comando.Comando);
    }
}
