/*
 * Starts a silviculture irrigation valve-block controller for one device. Handle first reads the
 * device's controlling record. If that read fails, it makes sure the applying record exists, then
 * gets or initializes the controlling record. ChecarConfiguracao then confirms that the record's
 * position sensor, digital input and per-section seedling irrigators can all be fetched over the
 * bus. When they can't and the request asks for reconfiguration, Configurar assigns the first
 * suitable components found on the device's microcontroller, and the record is saved. Last, the
 * controller service is initialized and the event it returns is mapped to the warnings this
 * command returns.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaIrrigacaoBlocoValvulas;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasDigital;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasDigital.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaIrrigacaoBlocoValvulas;

/// <summary>
/// Command handler whose bus, specific-controller factory and controller service arrive through the
/// primary constructor. The same bus carries the repository calls and every component query below.
/// </summary>
internal sealed class IniciandoControladorSilviculturaIrrigacaoBlocoValvulas(
    Bus bus,
    ServicoControladorEspecificoFabrica<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> fabricaControladorEspecifico,
    ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servicoControlador) :
    CommandHandler<IniciarControlador<AvisosIrrigacaoBlocoDeValvulas>, AvisosIrrigacaoBlocoDeValvulas>
{
    /// <summary>
    /// Fixes the controller type used both to look up the controlling record and to initialize it
    /// when it is missing.
    /// </summary>
    private const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.IrrigacaoBlocoDeValvulas;

    public async Task<AvisosIrrigacaoBlocoDeValvulas> Handle(IniciarControlador<AvisosIrrigacaoBlocoDeValvulas> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando> resultadoLeituraControlando = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, cancellationToken).NoSync();
        // A successful first read skips the whole initialization branch, so an existing record is
        // never re-initialized.
        if (!resultadoLeituraControlando.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoSilvicultura>? controlando, out AvisosDispositivoControlando avisosRecuperarControlando))
        {
            // The applying record has to be obtained or initialized before the controlling record
            // is. Only its failure matters: the value is discarded, and its warnings end the
            // command.
            Result<DispositivoAplicando<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoAplicando> resultadoLeituraAplicando =
                await RepositorioDispositivoAplicandoSilvicultura.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, cancellationToken).NoSync();
            if (!resultadoLeituraAplicando.TryGetValue(out _, out AvisosDispositivoAplicando avisos))
                return avisos;

            // Passes a one-element list holding 1.4 metres to the initialization call.
            Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando> resultado = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(
                bus, request.Solicitante,
                request.IdentidadeDispositivo,
                IdentidadeTipoControlador,
                [new Metre(1.4f)],
                cancellationToken).NoSync();
            // This assigns the same controlando variable declared in the first read. Both paths
            // therefore leave it set before the configuration check.
            if (!resultado.TryGetValue(out controlando, out avisosRecuperarControlando))
                return avisosRecuperarControlando;
        }

        bool configurado = await ChecarConfiguracao(request.Solicitante, controlando, cancellationToken).NoSync();
        // Reconfiguration is attempted only when the check fails and the request allows it. If
        // Reconfigurar is false, the controller still starts, with configurado left false.
        if (!configurado && request.Reconfigurar)
        {
            configurado = await Configurar(request.Solicitante, controlando, cancellationToken).NoSync();
            if (!configurado)
                return AvisosIrrigacaoBlocoDeValvulas.ConfiguracaoIncorreta;

            // Persists the component identities that Configurar assigned in memory. A failed
            // configuration returns before this point, so its partial assignments are not saved.
            await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, request.Solicitante, controlando, cancellationToken).NoSync();
        }

        // The specific controller comes from the factory, keyed by the controller type stored in
        // the record. configurado is passed through, so an unconfigured start is possible.
        DomainEvent evento = await servicoControlador.Inicializar(
            request.Solicitante,
            controlando,
            request.SessaoDoDispositivo,
            fabricaControladorEspecifico.Criar(controlando.Identidade.IdentidadeTipoControlador),
            new Millisecond(100),
            configurado, true, true, new Minute(10), new Second(1), false,
            new Metre(1),
            new Millisecond(0),
            true, false, 1,
            cancellationToken).NoSync();
        // The service's resulting event becomes the command's warnings.
        return AdaptadorControlador.CriarAvisosControlador(evento);
    }

    /// <summary>
    /// Returns true only when every referenced component resolves on the bus. Any null identity or
    /// failed query short-circuits to false.
    /// </summary>
    private async Task<bool> ChecarConfiguracao(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken)
    {
        if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
            return false;

        // The position sensor may be either kind. The regular sensor query runs first, and the
        // precise sensor query runs only if it fails. If either succeeds, the check continues.
        Result<SensorPosicao, AvisosSensorPosicao> resultadoSensor = await bus.Send(new ObterSensorPosicao(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();
        if (!resultadoSensor.TryGetValue(out _, out _))
        {
            Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso> resultadoSensorPreciso = await bus.Send(new ObterSensorPosicaoPreciso(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();
            if (!resultadoSensorPreciso.TryGetValue(out _, out _))
                return false;
        }

        // Unlike the sensor and section identities, this identity is sent without a null check.
        Result<EntradaDigital, AvisosEntradaDigital> resultadoEntrada = await bus.Send(new ObterEntradaDigital(solicitante, dispositivoControlando.ComponenteTeorico1.IdentidadeComponente, false, false), cancellationToken).NoSync();
        if (!resultadoEntrada.TryGetValue(out _, out _))
            return false;

        // Each section needs its own seedling irrigator. A device with zero sections passes this
        // loop trivially.
        foreach (DispositivoControlandoSecao<ParametroTipoAplicacaoSilvicultura> secao in dispositivoControlando.Secoes)
        {
            if (secao.ComponenteTeorico0.IdentidadeComponente == null)
                return false;
            Result<IrrigadorDeMuda, AvisosIrrigadorDeMuda> resultadoIrrigadorDeMuda = await bus.Send(new ObterIrrigadorDeMuda(solicitante, secao.ComponenteTeorico0.IdentidadeComponente, false, false), cancellationToken).NoSync();
            if (!resultadoIrrigadorDeMuda.TryGetValue(out _, out _))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Fills the controlling record's component identities in place, taking the first usable
    /// components. It returns false as soon as a required kind is missing. Assignments made before
    /// that point stay on the in-memory object.
    /// </summary>
    private async Task<bool> Configurar(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando, CancellationToken cancellationToken)
    {
        IdentidadeMicrocontrolador identidadeMicrocontrolador = await ServicoSessaoDeTrabalho.ObterMicrocontrolador(bus, solicitante, dispositivoControlando.IdentidadeEletronica, cancellationToken).NoSync();

        // Precise position sensors are preferred and are looked up on this device's
        // microcontroller. An empty array counts the same as a failed query.
        Result<SensorPosicaoPreciso[], AvisosSensorPosicaoPreciso> resultadoSensorPreciso = await bus.Send(new ObterTodosSensoresPosicaoPreciso(solicitante, identidadeMicrocontrolador), cancellationToken).NoSync();
        if (!resultadoSensorPreciso.TryGetValue(out SensorPosicaoPreciso[]? sensoresPrecisos, out _) || sensoresPrecisos.Length == 0)
        {
            // The fallback asks for regular position sensors with a null microcontroller identity
            // instead of the resolved one.
            Result<SensorPosicao[], AvisosSensorPosicao> resultadoSensor = await bus.Send(new ObterTodosSensoresPosicao(solicitante, null), cancellationToken).NoSync();
            if (!resultadoSensor.TryGetValue(out SensorPosicao[]? sensores, out _) || sensores.Length == 0)
                return false;
            // The first element is taken, whatever the array's order.
            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensores[0].Identidade;
        }
        else
            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPrecisos[0].Identidade;

        // A digital input is required. The first one found on the microcontroller is assigned.
        Result<EntradaDigital[], AvisosEntradaDigital> resultadoEntradaDigital = await bus.Send(new ObterTodasEntradasDigital(solicitante, identidadeMicrocontrolador), cancellationToken).NoSync();
        if (!resultadoEntradaDigital.TryGetValue(out EntradaDigital[]? entradas, out _) || entradas.Length == 0)
            return false;
        dispositivoControlando.ComponenteTeorico1.IdentidadeComponente = entradas[0].Identidade;

        Result<IrrigadorDeMuda[], AvisosIrrigadorDeMuda> resultadoIrrigadorDeMuda = await bus.Send(new ObterTodosIrrigadoresDeMuda(solicitante, identidadeMicrocontrolador), cancellationToken).NoSync();
        // There must be at least as many irrigators as sections. Example: 3 sections and 4
        // irrigators gives sections 0 to 2 irrigators 0 to 2, and the fourth stays unused. With 2
        // irrigators the method returns false, after the sensor and input have already been
        // assigned.
        if (!resultadoIrrigadorDeMuda.TryGetValue(out IrrigadorDeMuda[]? irrigadores, out _) || irrigadores.Length < dispositivoControlando.Secoes.Count)
            return false;
        for (int i = 0; i < dispositivoControlando.Secoes.Count; i++)
            dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente = irrigadores[i].Identidade;

        // Reaching here means every section received an irrigator, so the caller can save the
        // record.
        return true;
    }
}
