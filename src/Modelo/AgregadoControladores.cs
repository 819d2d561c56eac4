using System.Collections.Concurrent;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOficina.AgentesDispositivos.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.Modelo.AgregadoControladores;

/// <summary>
/// The command a controller holds now.
/// </summary>
public sealed record ComandoControlador<TComando>(TComando Comando);

/// <summary>
/// The settings a start handler passes when it starts a controller.
/// </summary>
public sealed record ConfiguracaoControlador(
    Millisecond PeriodicidadeIncremento,
    bool Configurado,
    bool HabilitarIncremento,
    bool HabilitarEscrita,
    Minute PeriodicidadeMaximaParaGravacaoEmCicloDeTrabalho,
    Second PeriodicidadeMaximaParaRepeticaoDeIncremento,
    bool ConsiderarDistanciaPrecisaoIncremento,
    Metre TesteAvancarDistanciaIncremento,
    Millisecond PrecisaoTempo,
    bool HabilitarFrenagem,
    bool HabilitarFrenagemViaSoftware,
    float FatorIncremento);

/// <summary>
/// A controller was started; Configurado tells whether its components were confirmed or assigned.
/// </summary>
public sealed record ControladorInicializado(IdentidadeDispositivoControlando Identidade, bool Configurado) : DomainEvent;

/// <summary>
/// No started controller is stored under that identity.
/// </summary>
public sealed record ControladorNaoEncontrado(IdentidadeDispositivoControlando Identidade) : DomainEvent;

/// <summary>
/// The aggregate: one device's controller of one type, with its command and what started it.
/// </summary>
public sealed class Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando>(
    IdentidadeDispositivoControlando identidade,
    TComando comando)
{
    public IdentidadeDispositivoControlando Identidade { get; } = identidade;

    public ComandoControlador<TComando> Comando { get; set; } = new(comando);

    public DispositivoControlando<TParametro>? DispositivoControlando { get; set; }

    public SessaoAgenteDispositivo SessaoDoDispositivo { get; set; }

    public ControladorEspecifico? ControladorEspecifico { get; set; }

    public ConfiguracaoControlador? Configuracao { get; set; }
}

/// <summary>
/// Keeps the started controllers in memory, by identity.
/// </summary>
public sealed class RepositorioControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando>
{
    readonly ConcurrentDictionary<IdentidadeDispositivoControlando, Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando>> controladores = new();

    public Task<Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando>?> Restaurar(
        IdentidadeDispositivoControlando identidade,
        CancellationToken cancellationToken) =>
        Task.FromResult(controladores.GetValueOrDefault(identidade));

    public Task Salvar(Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando> controlador, CancellationToken cancellationToken)
    {
        controladores[controlador.Identidade] = controlador;
        return Task.CompletedTask;
    }
}

/// <summary>
/// Starts controllers and changes their commands, answering each with a domain event.
/// </summary>
public sealed class ServicoControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando>(
    RepositorioControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando> repositorio)
    where TComando : new()
{
    /// <summary>
    /// Starts the controller of the record's identity, or starts the stored one again keeping its
    /// command; a new controller starts off. The event tells whether it started configured.
    /// </summary>
    public async Task<DomainEvent> Inicializar(
        IdentidadeDispositivo solicitante,
        DispositivoControlando<TParametro> dispositivoControlando,
        SessaoAgenteDispositivo sessaoDoDispositivo,
        ControladorEspecifico controladorEspecifico,
        Millisecond periodicidadeIncremento,
        bool configurado,
        bool habilitarIncremento,
        bool habilitarEscrita,
        Minute periodicidadeMaximaParaGravacaoEmCicloDeTrabalho,
        Second periodicidadeMaximaParaRepeticaoDeIncremento,
        bool considerarDistanciaPrecisaoIncremento,
        Metre testeAvancarDistanciaIncremento,
        Millisecond precisaoTempo,
        bool habilitarFrenagem,
        bool habilitarFrenagemViaSoftware,
        float fatorIncremento,
        CancellationToken cancellationToken)
    {
        var controlador = await repositorio.Restaurar(dispositivoControlando.Identidade, cancellationToken).NoSync()
            ?? new(dispositivoControlando.Identidade, new TComando());
        controlador.DispositivoControlando = dispositivoControlando;
        controlador.SessaoDoDispositivo = sessaoDoDispositivo;
        controlador.ControladorEspecifico = controladorEspecifico;
        controlador.Configuracao = new(periodicidadeIncremento, configurado, habilitarIncremento, habilitarEscrita,
            periodicidadeMaximaParaGravacaoEmCicloDeTrabalho, periodicidadeMaximaParaRepeticaoDeIncremento, considerarDistanciaPrecisaoIncremento,
            testeAvancarDistanciaIncremento, precisaoTempo, habilitarFrenagem, habilitarFrenagemViaSoftware, fatorIncremento);
        await repositorio.Salvar(controlador, cancellationToken).NoSync();
        return new ControladorInicializado(controlador.Identidade, configurado);
    }

    /// <summary>
    /// Replaces the command of the started controller under that identity.
    /// </summary>
    public async Task<DomainEvent> AlterarComando(IdentidadeDispositivoControlando identidade, TComando comando, CancellationToken cancellationToken)
    {
        var controlador = await repositorio.Restaurar(identidade, cancellationToken).NoSync();
        if (controlador == null)
            return new ControladorNaoEncontrado(identidade);

        controlador.Comando = new(comando);
        await repositorio.Salvar(controlador, cancellationToken).NoSync();
        return AlteracaoRealizada.Corretamente;
    }
}
