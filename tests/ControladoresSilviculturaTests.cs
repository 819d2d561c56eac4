/*
 * Checks the silviculture controllers end to end by sending messages through a bus that holds a
 * simulated machine and the silviculture module. Each test starts controllers, changes or reads
 * their commands, and inspects the saved record and the published events. The constructor's bus
 * gives device 7 one component of every kind; some tests rebuild the bus with fewer components to
 * drive the failure paths. Every event from every bus built here lands in one shared list.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ComandoSilviculturaEspecifico;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaIrrigacaoBlocoValvulas;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaMarcadorDeCovas;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSensorDeMuda;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSubsolagem;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Simulacao;
using static Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador.IdentidadeTipoControladorSilvicultura;

namespace Solribex.Maquina.Controladores.Silvicultura.Tests;

/// <summary>
/// Each job and the rules it rests on, through a bus set up as the example sets it: the stand-in for
/// a machine whose device 7 has one component of each kind (plain and precise position sensors
/// both), then the module.
/// </summary>
public sealed class ControladoresSilviculturaTests
{
    /// <summary>
    /// Passed as requester on every start and record lookup; no test varies it.
    /// </summary>
    static readonly IdentidadeDispositivo Solicitante = new(1);

    /// <summary>
    /// Subscribed by every bus Montar builds, so rebuilding the bus keeps appending to this same
    /// list.
    /// </summary>
    readonly List<object> eventos = [];
    /// <summary>
    /// Not readonly because tests that need fewer components replace it through Montar.
    /// </summary>
    Bus bus;

    /// <summary>
    /// One id per component kind, 11 to 16, so each assertion can tell which kind filled a slot.
    /// </summary>
    public ControladoresSilviculturaTests() => bus = Montar(new()
    {
        ["SensoresPosicao"] = [11], ["SensoresPosicaoPreciso"] = [12], ["EntradasDigital"] = [13],
        ["IrrigadoresDeMuda"] = [14], ["MarcadoresDePosicao"] = [15], ["SensoresDigitaisDePosicao"] = [16],
    });

    Bus Montar(Dictionary<string, int[]> componentes)
    {
        Bus novo = new();
        // The machine's handlers go on first, then the module's, and the event subscription is
        // added last.
        new MaquinaSimulada([new Microcontrolador(1, 7, componentes)]).Registrar(novo);
        ModuloControladoresSilvicultura.Registrar(novo);
        novo.Subscribe(eventos.Add);
        return novo;
    }

    /// <summary>Starts a controller of device 7 (or another) and answers the name of the warning.</summary>
    async Task<string> Iniciar<TAvisos>(bool reconfigurar = true, int dispositivo = 7) =>
        ((dynamic)(await bus.Send(new IniciarControlador<TAvisos>(Solicitante, new(dispositivo), new(1), reconfigurar), default))!).Aviso;

    /// <summary>
    /// Always targets device 7 and returns the warning itself, not a result.
    /// </summary>
    Task<AvisosControlador> Alterar<TComando>(TComando comando) => bus.Send(new AlterarComandoControlador<TComando>(new(7), comando), default);

    /// <summary>
    /// A missing command comes back in Error, carrying the warning the read handler chose.
    /// </summary>
    Task<Result<TComando, AvisosControlador>> Obter<TComando>(int dispositivo = 7) => bus.Send(new ObterComandoControlador<TComando>(new(dispositivo)), default);

    /// <summary>
    /// Device 7 plus the silviculture application kind and the controller type's byte; this is also
    /// the identity carried by ComandoControladorAlterado events.
    /// </summary>
    static IdentidadeDispositivoControlando Identidade(IdentidadeTipoControladorSilvicultura tipo) =>
        new(new(7), new(FabricaIdentidadeTipoAplicacao.Silvicultura, (byte)tipo));

    /// <summary>The components on the record: the position sensor, the second slot, then each section's.</summary>
    async Task<int?[]> Componentes(IdentidadeTipoControladorSilvicultura tipo)
    {
        // Value is read without checking, so a record must exist even after a failed start; the
        // failure tests find one with every slot empty.
        DispositivoControlando<ParametroTipoAplicacaoSilvicultura> registro = (await bus.Send(new ObterDispositivoControlandoSilvicultura(Solicitante, Identidade(tipo)), default)).Value;
        // Every test sees three entries, so the record has one section here.
        return [registro.ComponenteTeoricoSensorPosicao.IdentidadeComponente?.Valor, registro.ComponenteTeorico1.IdentidadeComponente?.Valor,
            .. registro.Secoes.Select(secao => secao.ComponenteTeorico0.IdentidadeComponente?.Valor)];
    }

    [Fact]
    public async Task IniciarIrrigacaoAtribuiSensorPrecisoEntradaEUmIrrigadorPorSecao()
    {
        Assert.Equal("Nenhum", await Iniciar<AvisosIrrigacaoBlocoDeValvulas>());
        // The precise sensor 12 wins over the plain 11; the digital input 13 fills the second slot
        // and irrigator 14 the section.
        Assert.Equal([12, 13, 14], await Componentes(IrrigacaoBlocoDeValvulas));
    }

    [Fact]
    public async Task IniciarMarcadorAtribuiSensorPrecisoEUmMarcadorPorSecao()
    {
        Assert.Equal("Nenhum", await Iniciar<AvisosMarcadorDeCovas>());
        // The marker leaves the second slot empty and puts marker 15 in the section.
        Assert.Equal([12, null, 15], await Componentes(MarcadorDeCovas));
    }

    [Fact]
    public async Task IniciarSensorDeMudaAtribuiSensorPrecisoEUmSensorDigitalPorSecao()
    {
        Assert.Equal("Nenhum", await Iniciar<AvisosSensorDeMuda>());
        // The section takes the digital position sensor 16 rather than an input or marker.
        Assert.Equal([12, null, 16], await Componentes(SensorDeMuda));
    }

    [Fact]
    public async Task IniciarSubsolagemAtribuiSensorPreciso()
    {
        Assert.Equal("Nenhum", await Iniciar<AvisosSubsolagem>());
        // Only the sensor is assigned, yet the record still has one section, left empty.
        Assert.Equal([12, null, null], await Componentes(Subsolagem));
    }

    [Fact]
    public async Task ReconfigurarQueFalhaAvisaSemSalvarNemIniciar()
    {
        // A machine with nothing but plain sensor 11, too little for irrigation, marker or
        // seedling sensor.
        bus = Montar(new() { ["SensoresPosicao"] = [11] });
        Assert.Equal("ConfiguracaoIncorreta", await Iniciar<AvisosIrrigacaoBlocoDeValvulas>());
        Assert.Equal([null, null, null], await Componentes(IrrigacaoBlocoDeValvulas));
        // The failed start also started no controller, so reading its command finds none.
        Assert.Equal(AvisosControlador.ControladorEspecificoNaoEncontrado, (await Obter<ComandoIrrigacaoBlocoDeValvulas>()).Error);
        Assert.Equal("ConfiguracaoIncorreta", await Iniciar<AvisosMarcadorDeCovas>());
        Assert.Equal([null, null, null], await Componentes(MarcadorDeCovas));
        // The seedling sensor reports a different warning than the other two for the same missing
        // components, and still saves nothing.
        Assert.Equal("FalhaNaStreamDeMensagem", await Iniciar<AvisosSensorDeMuda>());
        Assert.Equal([null, null, null], await Componentes(SensorDeMuda));
        // An empty component map gives even subsolagem, which needs only a sensor, nothing to
        // assign.
        bus = Montar([]);
        Assert.Equal("ConfiguracaoVazia", await Iniciar<AvisosSubsolagem>());
        Assert.Equal(AvisosControlador.SemAlteracoesPossiveis, (await Obter<ComandoSubsolagem>()).Error);
    }

    [Fact]
    public async Task AlterarIrrigacaoPublicaComandoAlterado()
    {
        await Iniciar<AvisosIrrigacaoBlocoDeValvulas>();
        Assert.Equal(AvisosControlador.Nenhum, await Alterar(new ComandoIrrigacaoBlocoDeValvulas(true)));
        // Single proves that starting publishes nothing and one change publishes exactly one
        // event; equality compares the identity and the command by value.
        Assert.Equal(new ComandoControladorAlterado<ComandoIrrigacaoBlocoDeValvulas>(Identidade(IrrigacaoBlocoDeValvulas), new(true)), Assert.Single(eventos));
    }

    [Fact]
    public async Task AlterarMarcadorPublicaComandoAlterado()
    {
        await Iniciar<AvisosMarcadorDeCovas>();
        Assert.Equal(AvisosControlador.Nenhum, await Alterar(new ComandoMarcadorDeCovas(true)));
        Assert.Equal(new ComandoControladorAlterado<ComandoMarcadorDeCovas>(Identidade(MarcadorDeCovas), new(true)), Assert.Single(eventos));
    }

    [Fact]
    public async Task AlterarSensorDeMudaPublicaComandoAlterado()
    {
        await Iniciar<AvisosSensorDeMuda>();
        Assert.Equal(AvisosControlador.Nenhum, await Alterar(new ComandoSensorDeMuda(true)));
        Assert.Equal(new ComandoControladorAlterado<ComandoSensorDeMuda>(Identidade(SensorDeMuda), new(true)), Assert.Single(eventos));
    }

    [Fact]
    public async Task ObterIrrigacaoDevolveOComandoAlterado()
    {
        // Before any start each kind's read handler answers its own warning:
        // ControladorEspecificoNaoEncontrado here, NaoEncontrado for the marker,
        // SoftwareDispositivoDesconhecido for the seedling sensor, SemAlteracoesPossiveis for
        // subsolagem.
        Assert.Equal(AvisosControlador.ControladorEspecificoNaoEncontrado, (await Obter<ComandoIrrigacaoBlocoDeValvulas>()).Error);
        await Iniciar<AvisosIrrigacaoBlocoDeValvulas>();
        await Alterar(new ComandoIrrigacaoBlocoDeValvulas(true));
        Assert.Equal(new ComandoIrrigacaoBlocoDeValvulas(true), (await Obter<ComandoIrrigacaoBlocoDeValvulas>()).Value);
    }

    [Fact]
    public async Task ObterMarcadorDevolveOComandoAlterado()
    {
        Assert.Equal(AvisosControlador.NaoEncontrado, (await Obter<ComandoMarcadorDeCovas>()).Error);
        await Iniciar<AvisosMarcadorDeCovas>();
        await Alterar(new ComandoMarcadorDeCovas(true));
        Assert.Equal(new ComandoMarcadorDeCovas(true), (await Obter<ComandoMarcadorDeCovas>()).Value);
    }

    [Fact]
    public async Task ObterSensorDeMudaDevolveOComandoAlterado()
    {
        Assert.Equal(AvisosControlador.SoftwareDispositivoDesconhecido, (await Obter<ComandoSensorDeMuda>()).Error);
        await Iniciar<AvisosSensorDeMuda>();
        await Alterar(new ComandoSensorDeMuda(true));
        Assert.Equal(new ComandoSensorDeMuda(true), (await Obter<ComandoSensorDeMuda>()).Value);
    }

    [Fact]
    public async Task ObterSubsolagemDevolveComandoDesligadoAposIniciar()
    {
        Assert.Equal(AvisosControlador.SemAlteracoesPossiveis, (await Obter<ComandoSubsolagem>()).Error);
        await Iniciar<AvisosSubsolagem>();
        // With no change sent, the command reads as off right after start.
        Assert.Equal(new ComandoSubsolagem(false), (await Obter<ComandoSubsolagem>()).Value);
    }

    [Fact]
    public async Task SimularMarcacaoPontoSoNumControladorIniciado()
    {
        // Aimed at the marker's identity; the same message fails before start and succeeds after.
        ComandoSimularMarcacaoPonto comando = new(Identidade(MarcadorDeCovas), new Posicao(12.5, 3));
        Assert.Equal(AvisosControlador.OperacaoRealizadaComFalha, await bus.Send(comando, default));
        await Iniciar<AvisosMarcadorDeCovas>();
        Assert.Equal(AvisosControlador.Nenhum, await bus.Send(comando, default));
    }

    [Fact]
    public async Task IniciarSemReconfigurarUmRegistroNovoIniciaSemConfiguracaoENadaAtribui()
    {
        // Without reconfiguring, a record that was never configured cannot start, and no
        // components are assigned.
        Assert.Equal("OperacaoRealizadaComFalha", await Iniciar<AvisosIrrigacaoBlocoDeValvulas>(reconfigurar: false));
        Assert.Equal([null, null, null], await Componentes(IrrigacaoBlocoDeValvulas));
    }

    [Fact]
    public async Task NovoInicioSemReconfigurarPassaNaChecagemDoRegistroSalvoEMantemOComando()
    {
        await Iniciar<AvisosIrrigacaoBlocoDeValvulas>();
        await Alterar(new ComandoIrrigacaoBlocoDeValvulas(true));
        // The saved record from the earlier full start lets this restart pass without
        // reconfiguring.
        Assert.Equal("Nenhum", await Iniciar<AvisosIrrigacaoBlocoDeValvulas>(reconfigurar: false));
        // Restarting keeps the command changed before it instead of resetting it.
        Assert.Equal(new ComandoIrrigacaoBlocoDeValvulas(true), (await Obter<ComandoIrrigacaoBlocoDeValvulas>()).Value);
    }

    [Fact]
    public async Task SemSensorPrecisoAtribuiUmSensorSimples()
    {
        bus = Montar(new() { ["SensoresPosicao"] = [11] });
        Assert.Equal("Nenhum", await Iniciar<AvisosSubsolagem>());
        // With no precise sensor the plain one, 11, fills the position slot.
        Assert.Equal([11, null, null], await Componentes(Subsolagem));
    }

    [Fact]
    public async Task DispositivoForaDaMaquinaRecebeOAvisoDoCadastroENadaInicia()
    {
        // Device 8 is not on the machine, so the record lookup's warning comes back and no
        // controller starts.
        Assert.Equal("DispositivoDesconhecido", await Iniciar<AvisosSubsolagem>(dispositivo: 8));
        Assert.Equal(AvisosControlador.SemAlteracoesPossiveis, (await Obter<ComandoSubsolagem>(dispositivo: 8)).Error);
    }

    [Fact]
    public async Task AlterarAntesDeIniciarNaoEncontraOControladorENadaPublica()
    {
        // A change before start finds no controller, and the empty event list shows nothing was
        // published.
        Assert.Equal(AvisosControlador.ControladorEspecificoNaoEncontrado, await Alterar(new ComandoMarcadorDeCovas(true)));
        Assert.Empty(eventos);
    }

    [Fact]
    public async Task SensorDeMudaLeOProprioComandoENaoODoMarcador()
    {
        await Iniciar<AvisosMarcadorDeCovas>();
        await Iniciar<AvisosSensorDeMuda>();
        await Alterar(new ComandoMarcadorDeCovas(true));
        // Both controllers sit on device 7, yet changing the marker leaves the seedling sensor's
        // command off, so commands are kept per controller type.
        Assert.Equal(new ComandoSensorDeMuda(false), (await Obter<ComandoSensorDeMuda>()).Value);
    }
}
