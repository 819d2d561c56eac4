using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOficina.AgentesDispositivos.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.Controladores
{
    /// <summary>
    /// What a controller's change, read or simulation answers when it did not simply succeed.
    /// </summary>
    public enum AvisosControlador
    {
        Nenhum,
        OperacaoRealizadaComFalha,
        ControladorEspecificoNaoEncontrado,
        NaoEncontrado,
        SoftwareDispositivoDesconhecido,
        SemAlteracoesPossiveis,
    }

    /// <summary>
    /// Starts one device's controller in the given work session; with Reconfigurar, components are
    /// assigned to a record that does not pass its check.
    /// </summary>
    public sealed record IniciarControlador<TAvisos>(IdentidadeDispositivo Solicitante, IdentidadeDispositivo IdentidadeDispositivo, SessaoAgenteDispositivo SessaoDoDispositivo, bool Reconfigurar)
        : Command<TAvisos>;

    /// <summary>
    /// Replaces the command of one device's started controller.
    /// </summary>
    public sealed record AlterarComandoControlador<TComando>(IdentidadeDispositivo IdentidadeDispositivo, TComando Comando) : Command<AvisosControlador>;

    /// <summary>
    /// Reads the command of one device's started controller.
    /// </summary>
    public sealed record ObterComandoControlador<TComando>(IdentidadeDispositivo IdentidadeDispositivo) : Query<Result<TComando, AvisosControlador>>;
}

namespace Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos
{
    /// <summary>
    /// Published once a controller's command was replaced, with the command as requested.
    /// </summary>
    public sealed record ComandoControladorAlterado<TComando>(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, TComando Comando);
}
