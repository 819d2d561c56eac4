using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;

/// <summary>
/// The command of a silviculture controller: whether it is on.
/// </summary>
public readonly record struct ComandoSilvicultura(bool Ligado);

/// <summary>
/// The part of a controller that does its own type's work.
/// </summary>
public interface ControladorEspecifico;

/// <summary>
/// Creates the specific controller of a controller type.
/// </summary>
public interface ServicoControladorEspecificoFabrica<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicadores, TSensores, TComando>
{
    ControladorEspecifico Criar(IdentidadeTipoControlador identidadeTipoControlador);
}
