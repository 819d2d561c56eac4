/*
 * Typed wrappers that turn calls into bus.Send messages to the registration service and the work
 * session, so handlers never build those messages themselves. Each wrapper returns the bus's task
 * without awaiting it, so failures and cancellation surface there. The controlling-device helpers
 * key a record by the device plus an IdentidadeTipoControlador made from the silviculture
 * application identity and the type enum cast to byte. ExtensoesLargurasSecoes supplies the width
 * array that ObterOuInicializar needs when it creates a record.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Dispositivo.Mensagens.ModuloOficina.DispositivosLocais;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;

/// <summary>
/// The registration service's record of a device under one silviculture controller type.
/// </summary>
public static class RepositorioDispositivoControlandoSilvicultura
{
    /// <summary>
    /// Sent as a Query rather than a Command, so it only reads and never creates. It builds its key
    /// with the same Identidade helper as ObterOuInicializar, so for one device and type both reach
    /// the same record.
    /// </summary>
    public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> Obter(
        Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo,
        IdentidadeTipoControladorSilvicultura identidadeTipoControlador, CancellationToken cancellationToken) =>
        bus.Send(new ObterDispositivoControlandoSilvicultura(solicitante, Identidade(identidadeDispositivo, identidadeTipoControlador)), cancellationToken);

    /// <summary>
    /// Reads the record, or creates it with one section per width.
    /// </summary>
    public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> ObterOuInicializar(
        Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo,
        IdentidadeTipoControladorSilvicultura identidadeTipoControlador, Metre[] largurasSecoes, CancellationToken cancellationToken) =>
        bus.Send(new ObterOuInicializarDispositivoControlandoSilvicultura(solicitante, Identidade(identidadeDispositivo, identidadeTipoControlador), largurasSecoes), cancellationToken);

    /// <summary>
    /// Sends the whole record as given, and the key comes from the record's own Identidade. A
    /// caller that assigned components on a record from Obter or ObterOuInicializar writes it back
    /// through this method.
    /// </summary>
    public static Task<UnitResult<AvisosDispositivoControlando>> Alterar(
        Bus bus, IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken) =>
        bus.Send(new AlterarDispositivoControlandoSilvicultura(solicitante, dispositivoControlando), cancellationToken);

    /// <summary>
    /// The same key the handlers build: the device, the silviculture application and the type.
    /// </summary>
    static IdentidadeDispositivoControlando Identidade(IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorSilvicultura identidadeTipoControlador) =>
        new(identidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)identidadeTipoControlador));
}

/// <summary>
/// The registration service's record of a device applying silviculture.
/// </summary>
public static class RepositorioDispositivoAplicandoSilvicultura
{
    /// <summary>
    /// The applying-device record is keyed by the device identity alone, with no controller type.
    /// Starting any silviculture controller type on one device therefore reaches the same record.
    /// </summary>
    public static Task<Result<DispositivoAplicando<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoAplicando>> ObterOuInicializar(
        Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, CancellationToken cancellationToken) =>
        bus.Send(new ObterOuInicializarDispositivoAplicandoSilvicultura(solicitante, identidadeDispositivo), cancellationToken);
}

/// <summary>
/// The work session on the machine.
/// </summary>
public static class ServicoSessaoDeTrabalho
{
    /// <summary>
    /// The microcontroller that is the given device's electronics.
    /// </summary>
    public static Task<IdentidadeMicrocontrolador> ObterMicrocontrolador(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeEletronica, CancellationToken cancellationToken) =>
        bus.Send(new ObterMicrocontroladorDispositivoLocal(solicitante, identidadeEletronica), cancellationToken);
}

/// <summary>
/// MetrosSecao always yields a one-element array, so a record created from it has a single section.
/// For example, 2.5m becomes [new Metre(2.5)]. The decimal-to-double cast can round widths that
/// have more significant digits than a double holds.
/// </summary>
public static class ExtensoesLargurasSecoes
{
    /// <summary>
    /// One section of this width, in metres.
    /// </summary>
    public static Metre[] MetrosSecao(this decimal largura) => [new Metre((double)largura)];
}
