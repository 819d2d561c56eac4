// Stand-in for the embedded components service's contracts: for each kind of component, the data, the
// warnings, the query for one component and the query for all of them on a microcontroller.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados
{
    public sealed record SensorPosicao(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao
{
    using Dados;

    public enum AvisosSensorPosicao { NaoEncontrado }

    public sealed record ObterSensorPosicao(IdentidadeDispositivo Solicitante, IdentidadeComponente? IdentidadeComponente, bool ComEstado, bool ComParametros) : Query<Result<SensorPosicao, AvisosSensorPosicao>>;

    public sealed record ObterTodosSensoresPosicao(IdentidadeDispositivo Solicitante, IdentidadeMicrocontrolador? IdentidadeMicrocontrolador) : Query<Result<SensorPosicao[], AvisosSensorPosicao>>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados
{
    public sealed record SensorPosicaoPreciso(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso
{
    using Dados;

    public enum AvisosSensorPosicaoPreciso { NaoEncontrado }

    public sealed record ObterSensorPosicaoPreciso(IdentidadeDispositivo Solicitante, IdentidadeComponente? IdentidadeComponente, bool ComEstado, bool ComParametros) : Query<Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>>;

    public sealed record ObterTodosSensoresPosicaoPreciso(IdentidadeDispositivo Solicitante, IdentidadeMicrocontrolador? IdentidadeMicrocontrolador) : Query<Result<SensorPosicaoPreciso[], AvisosSensorPosicaoPreciso>>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasDigital.Dados
{
    public sealed record EntradaDigital(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.EntradasDigital
{
    using Dados;

    public enum AvisosEntradaDigital { NaoEncontrado }

    public sealed record ObterEntradaDigital(IdentidadeDispositivo Solicitante, IdentidadeComponente? IdentidadeComponente, bool ComEstado, bool ComParametros) : Query<Result<EntradaDigital, AvisosEntradaDigital>>;

    public sealed record ObterTodasEntradasDigital(IdentidadeDispositivo Solicitante, IdentidadeMicrocontrolador? IdentidadeMicrocontrolador) : Query<Result<EntradaDigital[], AvisosEntradaDigital>>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados
{
    public sealed record IrrigadorDeMuda(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda
{
    using Dados;

    public enum AvisosIrrigadorDeMuda { NaoEncontrado }

    public sealed record ObterIrrigadorDeMuda(IdentidadeDispositivo Solicitante, IdentidadeComponente? IdentidadeComponente, bool ComEstado, bool ComParametros) : Query<Result<IrrigadorDeMuda, AvisosIrrigadorDeMuda>>;

    public sealed record ObterTodosIrrigadoresDeMuda(IdentidadeDispositivo Solicitante, IdentidadeMicrocontrolador? IdentidadeMicrocontrolador) : Query<Result<IrrigadorDeMuda[], AvisosIrrigadorDeMuda>>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados
{
    public sealed record MarcadorDePosicao(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao
{
    using Dados;

    public enum AvisosMarcadorDePosicao { NaoEncontrado }

    public sealed record ObterMarcadorDePosicao(IdentidadeDispositivo Solicitante, IdentidadeComponente? IdentidadeComponente, bool ComEstado, bool ComParametros) : Query<Result<MarcadorDePosicao, AvisosMarcadorDePosicao>>;

    public sealed record ObterTodosMarcadoresDePosicao(IdentidadeDispositivo Solicitante, IdentidadeMicrocontrolador? IdentidadeMicrocontrolador) : Query<Result<MarcadorDePosicao[], AvisosMarcadorDePosicao>>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados
{
    public sealed record SensorDigitalDePosicao(IdentidadeComponente Identidade);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao
{
    using Dados;

    public enum AvisosSensorDigitalDePosicao { NaoEncontrado }

    public sealed record ObterSensorDigitalDePosicao(IdentidadeDispositivo Solicitante, IdentidadeComponente? IdentidadeComponente, bool ComEstado, bool ComParametros) : Query<Result<SensorDigitalDePosicao, AvisosSensorDigitalDePosicao>>;

    public sealed record ObterTodosSensoresDigitaisDePosicao(IdentidadeDispositivo Solicitante, IdentidadeMicrocontrolador? IdentidadeMicrocontrolador) : Query<Result<SensorDigitalDePosicao[], AvisosSensorDigitalDePosicao>>;
}
