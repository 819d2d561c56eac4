/*
 * Starts the SensorDeMuda forestry controller for the requesting device. It loads that device's
 * controlling-device record, and if the lookup fails it first gets or initializes the
 * applying-device record and then initializes the controlling record. It then checks that the
 * record's position sensor and the sensor of each section resolve on the bus. If they don't and
 * the request sets Reconfigurar, it fills them from sensors found on the device's microcontroller
 * and saves the record. It then initializes the controller service with a type-specific controller
 * from the factory and turns the asynchronous result into warnings.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Silvicultura.ControlandoSilviculturaSensorDeMuda;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.CasosDeUso.Silvicultura.ControladorSilviculturaSensorDeMuda
{
    internal sealed class IniciandoControladorSilviculturaSensorDeMuda :
        CommandHandler<IniciarControlador<AvisosSensorDeMuda>, AvisosSensorDeMuda>
    {
        /// <summary>
        /// Every repository lookup and initialization of the controlling-device record in Handle is
        /// keyed by this type.
        /// </summary>
        private const IdentidadeTipoControladorSilvicultura IdentidadeTipoControlador = IdentidadeTipoControladorSilvicultura.SensorDeMuda;
        private readonly ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servicoControlador;
        private readonly Bus bus;
        private readonly ServicoControladorEspecificoFabrica<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> fabricaControladorEspecifico;

        public IniciandoControladorSilviculturaSensorDeMuda(
            Bus bus,
            ServicoControladorEspecificoFabrica<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> fabricaControladorEspecifico,
            ServicoControlador<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura, ParametroTipoAplicacaoSilvicultura, IndicadoresSilvicultura, SensoresSilvicultura, ComandoSilvicultura> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
            this.bus = bus;
            this.fabricaControladorEspecifico = fabricaControladorEspecifico;
        }
        public async Task<AvisosSensorDeMuda> Handle(
            IniciarControlador<AvisosSensorDeMuda> request,
            EventPublisher eventPublisher,
            CancellationToken cancellationToken)
        {
            // Load or create controlling devices configuration
            var dispositivoControlandoRes = await RepositorioDispositivoControlandoSilvicultura.Obter(
                this.bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, cancellationToken).NoSync();

            // The warnings from the failed lookup are discarded. The applying-device record is
            // fetched or initialized first, and the controlling-device record is initialized only
            // after that succeeds.
            if (!dispositivoControlandoRes.TryGetValue(out var dispositivoControlando, out _))
            {
                // Create physical devices configuration
                var dispositivoAplicandoRes = await RepositorioDispositivoAplicandoSilvicultura.ObterOuInicializar(
                    this.bus, request.Solicitante, request.IdentidadeDispositivo, cancellationToken).NoSync();

                // If the applying-device step fails, its warnings are returned and no
                // controlling-device record is created.
                if (!dispositivoAplicandoRes.TryGetValue(out _, out var avisosAplicando))
                {
                    return avisosAplicando;
                }

                // The second attempt initializes the record instead of only reading it, passing a
                // single length of 2 metres along with the controller type.
                dispositivoControlandoRes = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(this.bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador,
                    new[] { new Metre(2d) }, cancellationToken).NoSync();

                if (!dispositivoControlandoRes.TryGetValue(out dispositivoControlando, out var avisos))
                {
                    return avisos;
                }
            }

            // A false result does not stop startup. Without Reconfigurar, the controller is still
            // initialized with configurado set to false.
            var configurado = await this.ChecarConfiguracao(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();

            if (!configurado && request.Reconfigurar)
            {
                // Configurar changes dispositivoControlando in memory only. It may already have
                // set the position sensor before failing on the digital sensors, and that change
                // is not saved because Alterar is skipped.
                configurado = await this.Configurar(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();

                if (!configurado)
                {
                    return AvisosSensorDeMuda.FalhaNaStreamDeMensagem;
                }

                // Alterar runs only after a successful Configurar, so the stored record gets the
                // newly assigned sensor identities.
                await RepositorioDispositivoControlandoSilvicultura.Alterar(this.bus, request.Solicitante, dispositivoControlando, cancellationToken).NoSync();
            }

            // The specific controller is created from the type stored in the loaded record, not
            // from the class constant. The configuration result is passed through as configurado,
            // and the other arguments are fixed values.
            var eventoAssincrono = await this.servicoControlador.Inicializar(
                request.Solicitante, dispositivoControlando, request.SessaoDoDispositivo, this.fabricaControladorEspecifico.Criar(dispositivoControlando.Identidade.IdentidadeTipoControlador),
                new Millisecond(100f), configurado, true, false, new Minute(5f), new Second(0f),
                false, new Metre(0d), new Millisecond(0f), true, false, 1f, cancellationToken).NoSync();

            // Whatever the initialization produced is converted into the AvisosSensorDeMuda value
            // returned by the handler.
            return AdaptadorControlador.CriarAvisosControlador(eventoAssincrono);
        }

        /// <summary>
        /// Returns true only when the position sensor identity is set and resolves as a regular or
        /// a precise position sensor, and every section's ComponenteTeorico0 is set and resolves as
        /// a digital position sensor. With no sections, only the position sensor is checked.
        /// </summary>
        private async Task<bool> ChecarConfiguracao(
            IdentidadeDispositivo solicitante,
            DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando,
            CancellationToken cancellationToken)
        {
            if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
            {
                return false;
            }

            // The regular position sensor lookup is tried first, and the two false flags are
            // passed as given.
            var sensorPosicao = await this.bus.Send(
                new ObterSensorPosicao(solicitante,
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false,
                false),
                cancellationToken).NoSync();

            if (!sensorPosicao.TryGetValue(out _, out _))
            {
                // A failed regular lookup falls back to the precise-sensor query with the same
                // identity. The identity counts as valid if either lookup succeeds.
                var sensorPosicaoPreciso = await this.bus.Send(
                    new ObterSensorPosicaoPreciso(solicitante,
                    dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false),
                    cancellationToken).NoSync();

                if (!sensorPosicaoPreciso.TryGetValue(out _, out _))
                {
                    return false;
                }

            }

            // The loop stops at the first section whose component is unset or does not resolve, so
            // later sections are not queried.
            foreach (DispositivoControlandoSecao<ParametroTipoAplicacaoSilvicultura> secao in dispositivoControlando.Secoes)
            {
                if (secao.ComponenteTeorico0.IdentidadeComponente == null)
                {
                    return false;
                }

                var sensor = await this.bus.Send(
                   new ObterSensorDigitalDePosicao(solicitante,
                   secao.ComponenteTeorico0.IdentidadeComponente, false,
                   false),
                   cancellationToken).NoSync();

                if (!sensor.TryGetValue(out _, out _))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves the microcontroller behind the record's IdentidadeEletronica and assigns
        /// sensors from it to the record. Returns false when no position sensor is found or there
        /// are too few digital sensors for the sections.
        /// </summary>
        private async Task<bool> Configurar(
            IdentidadeDispositivo solicitante,
            DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlando,
            CancellationToken cancellationToken)
        {
            var identidadeMicrocontrolador = await ServicoSessaoDeTrabalho.ObterMicrocontrolador(
                this.bus,
                solicitante,
                dispositivoControlando.IdentidadeEletronica,
                cancellationToken).NoSync();

            // Precise position sensors on the microcontroller are preferred. A failed query or an
            // empty array falls through to the regular position sensor query.
            var sensoresP = await this.bus.Send(
                  new ObterTodosSensoresPosicaoPreciso(solicitante,
                  identidadeMicrocontrolador),
                  cancellationToken).NoSync();

            if (!sensoresP.TryGetValue(out var sensoresPrecisao, out _) || sensoresPrecisao.Length == 0)
            {
                // This fallback passes null instead of the microcontroller identity.
                var sensoresPosicao = await this.bus.Send(
                   new ObterTodosSensoresPosicao(solicitante,
                   null),
                   cancellationToken).NoSync();

                if (!sensoresPosicao.TryGetValue(out var sensores, out _) || sensores.Length == 0)
                {
                    return false;
                }

                // Only the first sensor returned is used. For example, with three sensors
                // returned, index 0 becomes the position sensor and the rest are ignored.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensores[0].Identidade;
            }
            else
            {
                // As with the fallback, the first precise sensor in the returned order is the one
                // assigned.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPrecisao[0].Identidade;
            }

            var sensoresD = await this.bus.Send(
                  new ObterTodosSensoresDigitaisDePosicao(solicitante,
                  identidadeMicrocontrolador),
                  cancellationToken).NoSync();

            // At least one digital sensor is needed per section. For example, four sections with
            // three sensors fails, while four sections with five sensors passes and the fifth
            // sensor stays unassigned.
            if (!sensoresD.TryGetValue(out var sensoresDigitais, out _)
                || sensoresDigitais.Length < dispositivoControlando.Secoes.Count)
            {
                return false;
            }

            // Assignment goes by index, so section i receives digital sensor i in the order the
            // query returned them.
            for (int i = 0; i < dispositivoControlando.Secoes.Count; i++)
            {
                dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente = sensoresDigitais[i].Identidade;
            }

            return true;
        }

    }
}
