// Stand-in for the registration service's contracts (the records of the controlling and applying devices,
// silviculture's type identities and type arguments, the messages that read and write the records) and
// for the work session's lookup of a device's microcontroller.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    public static class FabricaIdentidadeTipoAplicacao
    {
        public static readonly IdentidadeTipoAplicacao Silvicultura = new(3);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando
{
    /// <summary>A component slot of a device record; empty until a component is assigned to it.</summary>
    public sealed class ComponenteTeorico
    {
        public IdentidadeComponente? IdentidadeComponente { get; set; }
    }

    public sealed class DispositivoControlandoSecao<TParametro>
    {
        public Metre Largura { get; init; }

        public ComponenteTeorico ComponenteTeorico0 { get; init; } = new();
    }

    /// <summary>The record of a device under one controller type: the components assigned to it.</summary>
    public sealed class DispositivoControlando<TParametro>
    {
        public required IdentidadeDispositivoControlando Identidade { get; init; }

        public IdentidadeDispositivo IdentidadeEletronica { get; init; }

        public ComponenteTeorico ComponenteTeoricoSensorPosicao { get; init; } = new();

        public ComponenteTeorico ComponenteTeorico1 { get; init; } = new();

        public List<DispositivoControlandoSecao<TParametro>> Secoes { get; init; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando
{
    public sealed record DispositivoAplicando<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro>(IdentidadeDispositivo Identidade);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador
{
    public enum IdentidadeTipoControladorSilvicultura : byte { IrrigacaoBlocoDeValvulas = 1, MarcadorDeCovas, SensorDeMuda, Subsolagem }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao
{
    public sealed class ParametroTipoAplicacaoSilvicultura;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores
{
    public sealed class MetasSensorSilvicultura;

    public sealed class SensoresSilvicultura;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes
{
    public sealed class MetasAlarmeSilvicultura;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores
{
    public sealed class MetasIndicadorSilvicultura;

    public sealed class IndicadoresSilvicultura;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando
{
    public sealed record ObterDispositivoControlandoSilvicultura(IdentidadeDispositivo Solicitante, IdentidadeDispositivoControlando Identidade)
        : Query<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>;

    /// <summary>Reads the record, or creates it with one section per width given.</summary>
    public sealed record ObterOuInicializarDispositivoControlandoSilvicultura(IdentidadeDispositivo Solicitante, IdentidadeDispositivoControlando Identidade, Metre[] LargurasSecoes)
        : Command<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>;

    public sealed record AlterarDispositivoControlandoSilvicultura(IdentidadeDispositivo Solicitante, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> Dispositivo)
        : Command<UnitResult<AvisosDispositivoControlando>>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando
{
    public sealed record ObterOuInicializarDispositivoAplicandoSilvicultura(IdentidadeDispositivo Solicitante, IdentidadeDispositivo IdentidadeDispositivo)
        : Command<Result<DispositivoAplicando<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoAplicando>>;
}

namespace Solribex.Maquina.Dispositivo.Mensagens.ModuloOficina.DispositivosLocais
{
    /// <summary>The microcontroller that the work session knows as the given device's electronics.</summary>
    public sealed record ObterMicrocontroladorDispositivoLocal(IdentidadeDispositivo Solicitante, IdentidadeDispositivo IdentidadeEletronica) : Query<IdentidadeMicrocontrolador>;
}
