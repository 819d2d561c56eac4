/*
 * Answers a query for the ComandoSensorDeMuda command of one device's controller. It builds the
 * controller identity from the device id plus the silviculture application and the fixed sensor
 * type code, then asks the repository to restore the controller aggregate. When nothing is
 * restored, the result carries AvisosControlador.SoftwareDispositivoDesconhecido. Otherwise
 * AdaptadorControladorSilvicultura converts the stored command into the response data. The handler
 * only reads through the repository; it saves and publishes nothing.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSensorDeMuda;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using RepositorioControladorSilvicultura = Solribex.Maquina.Controladores.Modelo.AgregadoControladores.RepositorioControlador<
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
    Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoSilvicultura>;
using ControladorSilvicultura = Solribex.Maquina.Controladores.Modelo.AgregadoControladores.Controlador<
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
    Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoSilvicultura>;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSensorDeMuda;
internal sealed class ObtendoComandoSilviculturaSensorDeMuda : QueryHandler<
    ObterComandoControlador<ComandoSensorDeMuda>, Result<ComandoSensorDeMuda, AvisosControlador>>
{
    /// <summary>
    /// This becomes the type part of the identity passed to Restaurar, so a device is looked up
    /// only under this type code.
    /// </summary>
    const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.SensorDeMuda;

    readonly RepositorioControladorSilvicultura repositorioControlador;

    public ObtendoComandoSilviculturaSensorDeMuda(RepositorioControladorSilvicultura repositorioControlador) =>
        this.repositorioControlador = repositorioControlador;

    public async Task<Result<ComandoSensorDeMuda, AvisosControlador>> Handle(
        ObterComandoControlador<ComandoSensorDeMuda> request,
        CancellationToken cancellationToken
    )
    {
        // The device id alone is not the key. The type identity is built from the silviculture
        // application and the byte value of the constant above.
        var identidade = new IdentidadeDispositivoControlando(
            request.IdentidadeDispositivo,
            new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador)
        );

        // The result is nullable: a null aggregate means nothing was restored for this identity,
        // and the return below maps that case to a warning instead of throwing.
        ControladorSilvicultura? agregado = await repositorioControlador.Restaurar(
            identidade,
            cancellationToken
        ).NoSync();

        // Both outcomes share one Result: the warning on a miss, or else the command held on the
        // restored aggregate converted to ComandoSensorDeMuda. The caller must check which of the
        // two it received.
        return agregado == null ?
            AvisosControlador.SoftwareDispositivoDesconhecido :
            AdaptadorControladorSilvicultura.CriarDadoSensorDeMuda(agregado.Comando.Comando);
    }
}
