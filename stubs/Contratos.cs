// Stand-in for the data contracts of the machine's other services that this service's messages carry:
// device, controller-type, microcontroller, component and session identities, and the device warnings.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados
{
    public readonly record struct IdentidadeDispositivo(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    public readonly record struct IdentidadeTipoAplicacao(byte Valor);

    public readonly record struct IdentidadeTipoControlador(IdentidadeTipoAplicacao TipoAplicacao, byte Tipo);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    /// <summary>A device under one controller type: the key of its records.</summary>
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    public enum AvisosDispositivoControlando { NaoEncontrado, DispositivoDesconhecido }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando
{
    public enum AvisosDispositivoAplicando { DispositivoDesconhecido }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados
{
    public readonly record struct IdentidadeMicrocontrolador(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados
{
    public sealed record IdentidadeComponente(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloOficina.AgentesDispositivos.Dados
{
    /// <summary>The work session a device agent opened on the machine.</summary>
    public readonly record struct SessaoAgenteDispositivo(int Valor);
}
