// Stand-in for the machine's other services as this service reaches them over the bus: the registration
// service (device records kept in memory, created only for devices the machine has), the work session
// (a device's electronics to its microcontroller) and the embedded components service (components
// found by kind). It answers from a description of the machine's microcontrollers.
using System.Collections.Concurrent;
using System.Text.Json;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Dispositivo.Mensagens.ModuloOficina.DispositivosLocais;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasDigital;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasDigital.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Controlando = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando.DispositivoControlando<
    Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao.ParametroTipoAplicacaoSilvicultura>;

namespace Solribex.Maquina.Simulacao;

/// <summary>
/// One microcontroller of the machine: its identity, the device whose electronics it is, and the
/// identities of its components by kind (SensoresPosicao, SensoresPosicaoPreciso, EntradasDigital,
/// IrrigadoresDeMuda, MarcadoresDePosicao, SensoresDigitaisDePosicao).
/// </summary>
public sealed record Microcontrolador(int Identidade, int Dispositivo, Dictionary<string, int[]> Componentes);

public sealed class MaquinaSimulada(IReadOnlyList<Microcontrolador> microcontroladores)
{
    /// <summary>Records are kept serialised, so a caller's copy changes nothing until it is saved.</summary>
    readonly ConcurrentDictionary<IdentidadeDispositivoControlando, string> controlando = new();
    readonly ConcurrentDictionary<IdentidadeDispositivo, DispositivoAplicando<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura>> aplicando = new();

    public static MaquinaSimulada Ler(string caminho) => new(JsonSerializer.Deserialize<Microcontrolador[]>(File.ReadAllText(caminho))!);

    public void Registrar(Bus bus)
    {
        bus.Register(new Consulta<ObterDispositivoControlandoSilvicultura, Result<Controlando, AvisosDispositivoControlando>>(m => Ler(m.Identidade)));
        bus.Register(new Comando<ObterOuInicializarDispositivoControlandoSilvicultura, Result<Controlando, AvisosDispositivoControlando>>(ObterOuInicializar));
        bus.Register(new Comando<AlterarDispositivoControlandoSilvicultura, UnitResult<AvisosDispositivoControlando>>(Alterar));
        bus.Register(new Comando<ObterOuInicializarDispositivoAplicandoSilvicultura, Result<DispositivoAplicando<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoAplicando>>(m =>
            Existe(m.IdentidadeDispositivo) ? aplicando.GetOrAdd(m.IdentidadeDispositivo, identidade => new(identidade)) : AvisosDispositivoAplicando.DispositivoDesconhecido));
        bus.Register(new Consulta<ObterMicrocontroladorDispositivoLocal, IdentidadeMicrocontrolador>(m =>
            new(microcontroladores.First(microcontrolador => microcontrolador.Dispositivo == m.IdentidadeEletronica.Valor).Identidade)));

        Componentes(bus, "SensoresPosicao", (ObterSensorPosicao m) => m.IdentidadeComponente, (ObterTodosSensoresPosicao m) => m.IdentidadeMicrocontrolador, identidade => new SensorPosicao(identidade), AvisosSensorPosicao.NaoEncontrado);
        Componentes(bus, "SensoresPosicaoPreciso", (ObterSensorPosicaoPreciso m) => m.IdentidadeComponente, (ObterTodosSensoresPosicaoPreciso m) => m.IdentidadeMicrocontrolador, identidade => new SensorPosicaoPreciso(identidade), AvisosSensorPosicaoPreciso.NaoEncontrado);
        Componentes(bus, "EntradasDigital", (ObterEntradaDigital m) => m.IdentidadeComponente, (ObterTodasEntradasDigital m) => m.IdentidadeMicrocontrolador, identidade => new EntradaDigital(identidade), AvisosEntradaDigital.NaoEncontrado);
        Componentes(bus, "IrrigadoresDeMuda", (ObterIrrigadorDeMuda m) => m.IdentidadeComponente, (ObterTodosIrrigadoresDeMuda m) => m.IdentidadeMicrocontrolador, identidade => new IrrigadorDeMuda(identidade), AvisosIrrigadorDeMuda.NaoEncontrado);
        Componentes(bus, "MarcadoresDePosicao", (ObterMarcadorDePosicao m) => m.IdentidadeComponente, (ObterTodosMarcadoresDePosicao m) => m.IdentidadeMicrocontrolador, identidade => new MarcadorDePosicao(identidade), AvisosMarcadorDePosicao.NaoEncontrado);
        Componentes(bus, "SensoresDigitaisDePosicao", (ObterSensorDigitalDePosicao m) => m.IdentidadeComponente, (ObterTodosSensoresDigitaisDePosicao m) => m.IdentidadeMicrocontrolador, identidade => new SensorDigitalDePosicao(identidade), AvisosSensorDigitalDePosicao.NaoEncontrado);
    }

    bool Existe(IdentidadeDispositivo dispositivo) => microcontroladores.Any(microcontrolador => microcontrolador.Dispositivo == dispositivo.Valor);

    Result<Controlando, AvisosDispositivoControlando> Ler(IdentidadeDispositivoControlando identidade) =>
        controlando.TryGetValue(identidade, out string? registro) ? JsonSerializer.Deserialize<Controlando>(registro)! : AvisosDispositivoControlando.NaoEncontrado;

    Result<Controlando, AvisosDispositivoControlando> ObterOuInicializar(ObterOuInicializarDispositivoControlandoSilvicultura m)
    {
        if (!Existe(m.Identidade.IdentidadeDispositivo))
            return AvisosDispositivoControlando.DispositivoDesconhecido;
        controlando.TryAdd(m.Identidade, JsonSerializer.Serialize(new Controlando
        {
            Identidade = m.Identidade,
            IdentidadeEletronica = m.Identidade.IdentidadeDispositivo,
            Secoes = [.. m.LargurasSecoes.Select(largura => new DispositivoControlandoSecao<ParametroTipoAplicacaoSilvicultura> { Largura = largura })],
        }));
        return Ler(m.Identidade);
    }

    UnitResult<AvisosDispositivoControlando> Alterar(AlterarDispositivoControlandoSilvicultura m)
    {
        if (!controlando.ContainsKey(m.Dispositivo.Identidade))
            return AvisosDispositivoControlando.NaoEncontrado;
        controlando[m.Dispositivo.Identidade] = JsonSerializer.Serialize(m.Dispositivo);
        return UnitResult.Success<AvisosDispositivoControlando>();
    }

    /// <summary>A component is found only under its own kind; null lists every microcontroller's.</summary>
    IEnumerable<IdentidadeComponente> Componentes(string tipo, IdentidadeMicrocontrolador? microcontrolador) =>
        microcontroladores.Where(m => microcontrolador == null || m.Identidade == microcontrolador.Value.Valor)
            .SelectMany(m => m.Componentes.GetValueOrDefault(tipo, []))
            .Select(identidade => new IdentidadeComponente(identidade));

    void Componentes<TObter, TObterTodos, TDado, TAvisos>(Bus bus, string tipo, Func<TObter, IdentidadeComponente?> componente,
        Func<TObterTodos, IdentidadeMicrocontrolador?> microcontrolador, Func<IdentidadeComponente, TDado> criar, TAvisos naoEncontrado)
        where TObter : Query<Result<TDado, TAvisos>> where TObterTodos : Query<Result<TDado[], TAvisos>>
    {
        bus.Register(new Consulta<TObter, Result<TDado, TAvisos>>(m =>
            componente(m) is IdentidadeComponente identidade && Componentes(tipo, null).Contains(identidade) ? criar(identidade) : naoEncontrado));
        bus.Register(new Consulta<TObterTodos, Result<TDado[], TAvisos>>(m => Componentes(tipo, microcontrolador(m)).Select(criar).ToArray()));
    }

    sealed class Consulta<TQuery, TResposta>(Func<TQuery, TResposta> responder) : QueryHandler<TQuery, TResposta> where TQuery : Query<TResposta>
    {
        public Task<TResposta> Handle(TQuery query, CancellationToken cancellationToken) => Task.FromResult(responder(query));
    }

    sealed class Comando<TCommand, TResposta>(Func<TCommand, TResposta> responder) : CommandHandler<TCommand, TResposta> where TCommand : Command<TResposta>
    {
        public Task<TResposta> Handle(TCommand command, EventPublisher eventPublisher, CancellationToken cancellationToken) => Task.FromResult(responder(command));
    }
}
