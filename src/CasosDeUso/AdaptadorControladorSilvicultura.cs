/*
 * Maps between each silviculture controller's message command and the shared domain command
 * ComandoSilvicultura by copying the on/off flag Ligado, which is all either side carries.
 * CriarModelo extensions go from a message command to the domain command. The CriarDado methods go
 * back, one per controller type. Each call builds a new value, and a null message command throws
 * NullReferenceException when Ligado is read.
 */
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaIrrigacaoBlocoValvulas;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaMarcadorDeCovas;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSensorDeMuda;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSubsolagem;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura;

/// <summary>
/// Turns the silviculture controllers' message commands into the domain command and back.
/// </summary>
internal static class AdaptadorControladorSilvicultura
{
    public static ComandoSilvicultura CriarModelo(this ComandoIrrigacaoBlocoDeValvulas comando) => new(comando.Ligado);

    public static ComandoSilvicultura CriarModelo(this ComandoMarcadorDeCovas comando) => new(comando.Ligado);

    public static ComandoSilvicultura CriarModelo(this ComandoSensorDeMuda comando) => new(comando.Ligado);

    /// <summary>
    /// Unlike CriarModelo, this is not an extension method, so it is called on the class or passed
    /// as a method group.
    /// </summary>
    public static ComandoIrrigacaoBlocoDeValvulas CriarDadoIrrigacaoBlocoValvulas(ComandoSilvicultura comando) => new(comando.Ligado);

    public static ComandoMarcadorDeCovas CriarDadoMarcadorDeCovas(ComandoSilvicultura comando) => new(comando.Ligado);

    public static ComandoSensorDeMuda CriarDadoSensorDeMuda(ComandoSilvicultura comando) => new(comando.Ligado);

    public static ComandoSubsolagem CriarDadoSubsolagem(ComandoSilvicultura comando) => new(comando.Ligado);
}
