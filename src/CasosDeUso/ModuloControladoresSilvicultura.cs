/*
 * Builds the silviculture controllers' shared state and puts their handlers on a bus. One
 * repository, typed over the silviculture sensor, alarm, indicator, parameter and command types,
 * is handed both to a controller service and to a specific-controller factory, and every handler
 * is built on one of these three objects. Start handlers take the bus, the factory and the
 * service; change handlers take the service; read handlers take the repository alone; the
 * simulated point-marking handler takes the factory.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ComandoSilviculturaEspecifico;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaIrrigacaoBlocoValvulas;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaMarcadorDeCovas;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSensorDeMuda;
using Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSubsolagem;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.Silvicultura;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura;

/// <summary>
/// The start of the silviculture controllers: their repository, service and specific-controller
/// factory, and the twelve handlers on the bus.
/// </summary>
public static class ModuloControladoresSilvicultura
{
    /// <summary>
    /// Each call builds its own repository, so two buses set up by separate calls share no
    /// controllers or commands.
    /// </summary>
    public static void Registrar(Bus bus)
    {
        // Created first because the service and the factory both take it. They get the same
        // instance, so a command changed through the service is what the read handlers later
        // return.
        RepositorioControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> repositorio = new();
        ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servico = new(repositorio);
        ServicoControladorEspecificoSilviculturaFabrica fabrica = new(repositorio);

        // Start handlers also get the bus, so they can send further messages on it while starting.
        bus.Register(new IniciandoControladorSilviculturaIrrigacaoBlocoValvulas(bus, fabrica, servico));
        bus.Register(new AlterandoComandoSilviculturaIrrigacaoBlocoValvulas(servico));
        bus.Register(new ObtendoComandoSilviculturaIrrigacaoBlocoValvulas(repositorio));
        bus.Register(new IniciandoControladorSilviculturaMarcadorDeCovas(bus, fabrica, servico));
        bus.Register(new AlterandoComandoSilviculturaMarcadorDeCovas(servico));
        bus.Register(new ObtendoComandoSilviculturaMarcadorDeCovas(repositorio));
        bus.Register(new IniciandoControladorSilviculturaSensorDeMuda(bus, fabrica, servico));
        bus.Register(new AlterandoComandoSilviculturaSensorDeMuda(servico));
        bus.Register(new ObtendoComandoSilviculturaSensorDeMuda(repositorio));
        bus.Register(new IniciandoControladorSilviculturaSubsolagem(bus, fabrica, servico));
        bus.Register(new ObtendoComandoSilviculturaSubsolagem(repositorio));
        bus.Register(new AlterandoComandoSimularMarcacaoPonto(fabrica));
    }
}
