/*
 * Stores the points a started silviculture controller is simulated to have marked, inside the
 * specific controller attached to that controller's aggregate. Criar gives every controller a new
 * specific controller with no points. The simulation method looks the controller up in a
 * RepositorioControlador for ComandoSilvicultura, so it only succeeds once an aggregate carrying a
 * ControladorEspecificoSilvicultura has been stored there. The point is added to the stored object
 * itself and the aggregate is not saved again.
 */
using Solribex.Framework.Modelo;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ComandoSilviculturaEspecifico;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;

namespace Solribex.Maquina.Controladores.Modelo.Silvicultura;

/// <summary>
/// The specific controller of a silviculture controller: the points marked on it.
/// </summary>
public sealed class ControladorEspecificoSilvicultura : ControladorEspecifico
{
    /// <summary>
    /// Points are kept in the order they were simulated, and duplicates are kept.
    /// </summary>
    public List<Posicao> PontosMarcados { get; } = [];
}

/// <summary>
/// Creates the silviculture controllers' specific controllers and simulates their work.
/// </summary>
public sealed class ServicoControladorEspecificoSilviculturaFabrica(
    RepositorioControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> repositorioControlador)
    : ServicoControladorEspecificoFabrica<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura>
{
    /// <summary>
    /// Every controller type receives the same kind of specific controller, starting with an empty
    /// point list.
    /// </summary>
    public ControladorEspecifico Criar(IdentidadeTipoControlador identidadeTipoControlador) => new ControladorEspecificoSilvicultura();

    /// <summary>
    /// Records the point as marked by the started controller under that identity.
    /// </summary>
    public async Task<DomainEvent> ComandoColheitaFlorestalSimularMarcacaoPontoAlterado(
        IdentidadeDispositivoControlando identidade,
        Posicao posicao,
        CancellationToken cancellationToken)
    {
        var controlador = await repositorioControlador.Restaurar(identidade, cancellationToken).NoSync();
        // Three cases all answer ControladorNaoEncontrado: no stored controller, a null specific
        // controller, or a specific controller of another kind. The null-conditional makes a
        // missing controller fail the pattern instead of throwing.
        if (controlador?.ControladorEspecifico is not ControladorEspecificoSilvicultura controladorEspecifico)
            return new ControladorNaoEncontrado(identidade);

        // The repository returns the stored reference, so adding to this list changes the stored
        // controller directly. Later reads see the point without a Salvar.
        controladorEspecifico.PontosMarcados.Add(posicao);
        // CriarAvisosControlador turns this event into AvisosControlador.Nenhum.
        return AlteracaoRealizada.Corretamente;
    }
}
