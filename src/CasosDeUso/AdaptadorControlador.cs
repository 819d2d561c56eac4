using Solribex.Framework.Modelo;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;

namespace Solribex.Maquina.Controladores.CasosDeUso;

internal static class AdaptadorControlador
{
    /// <summary>
    /// The warning a controller's domain event answers: none for a change carried out or a
    /// configured start.
    /// </summary>
    public static AvisosControlador CriarAvisosControlador(this DomainEvent evento) => evento switch
    {
        AlteracaoRealizada or ControladorInicializado { Configurado: true } => AvisosControlador.Nenhum,
        ControladorNaoEncontrado => AvisosControlador.ControladorEspecificoNaoEncontrado,
        _ => AvisosControlador.OperacaoRealizadaComFalha,
    };
}
