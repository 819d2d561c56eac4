/*
 * Handles a request to change the ComandoMarcadorDeCovas command of one device's controller. It
 * builds the controller identity from the request's device and the fixed silviculture type code,
 * converts the command to the domain model, and hands both to the controller service. A
 * ComandoControladorAlterado event is published only when the service reports
 * AlteracaoRealizada.Corretamente. The service's result is turned into the returned
 * AvisosControlador in every case, so callers also get feedback when the change fails.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaMarcadorDeCovas;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using ServicoControladorSilvicultura = Solribex.Maquina.Controladores.Modelo.AgregadoControladores.ServicoControlador<
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.MetasSensorSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes.MetasAlarmeSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.MetasIndicadorSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores.IndicadoresSilvicultura,
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores.SensoresSilvicultura,
    Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoSilvicultura>;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaMarcadorDeCovas;
internal sealed class AlterandoComandoSilviculturaMarcadorDeCovas : CommandHandler<
    AlterarComandoControlador<ComandoMarcadorDeCovas>, AvisosControlador>
{
    /// <summary>
    /// Fixed type code this handler serves. It is cast to byte below to form the controller type
    /// identity, so the same device id with a different type code names a different controller.
    /// </summary>
    const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.MarcadorDeCovas;

    readonly ServicoControladorSilvicultura servicoControlador;

    public AlterandoComandoSilviculturaMarcadorDeCovas(ServicoControladorSilvicultura servicoControlador) =>
        this.servicoControlador = servicoControlador;

    public async Task<AvisosControlador> Handle(
        AlterarComandoControlador<ComandoMarcadorDeCovas> request,
        EventPublisher eventPublisher,
        CancellationToken cancellationToken
    )
    {
        // The identity pairs the device with the silviculture application and this type code. The
        // same value goes to the service and into the event, so both refer to one controller.
        IdentidadeDispositivoControlando identidade = new IdentidadeDispositivoControlando(
            request.IdentidadeDispositivo,
            new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)IdentidadeTipoControlador)
        );

        var modelo = AdaptadorControladorSilvicultura.CriarModelo(request.Comando);

        var resultado = await servicoControlador.AlterarComando(identidade, modelo, cancellationToken).NoSync();

        // object.Equals compares the result by value, so the event fires only after a successful
        // change. Any other outcome skips publishing but still reaches the return below.
        if (object.Equals(resultado, AlteracaoRealizada.Corretamente))
        {
            var evento = new ComandoControladorAlterado<ComandoMarcadorDeCovas>(identidade, request.Comando);
            eventPublisher.Publish(evento);
        }

        return AdaptadorControlador.CriarAvisosControlador(resultado);
    }
}
