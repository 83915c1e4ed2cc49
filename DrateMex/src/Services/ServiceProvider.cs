using FreshTinyIoC;
using DrateMex.Classes.GenericParameterization;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Services.CockpitParameters;
using DrateMex.Services.GenericParameters;
using DrateMex.Services.ValidationRuleParser;
using DrateMex.Services.TemplateParameters;
using DrateMex.Services.TemplateParameters.UIComponentProvider.CustomComponentProvider;
using DrateMex.Services.TemplateParameters.UIComponentProvider;
using Plugin.CrossLogger;
using DrateMex.Services.TemplateParameters.UIComponentProvider.GenericComponentProvider;
using FreshMvvm;
using Zalrovia.Linerecorder.IoddParserLibrary;
using Zalrovia.Linerecorder.IoddParserLibrary.Interfaces;
using DrateMex.Services.BLOBTransfer;

namespace DrateMex.Services
{
    public static class ServiceProvider
    {
        private static FreshTinyIoCContainer _container;

        static ServiceProvider()
        {
            _container = FreshTinyIOCBuiltIn.Current;

            // Parameterization management
            _container.Register<IValidationRuleParserService, ValidationRuleParserService>();
            _container.Register<ITemplateUIComponentProvider, TemplateUIComponentProvider>();
            _container.Register<ICustomComponentProvider, CustomComponentProvider>();
            _container.Register<IGenericComponentProvider, GenericComponentProvider>();
            _container.Register<ICockpitParametersProvider, CockpitParametersProvider>();
            _container.Register<IGenericUIComponentProvider, GenericUIComponentProvider>();
            _container.Register<ITemplateParametersProviderHelper, TemplateParametersProviderHelper>();
            _container.Register<IGenericParameterReaderWriterClass, GenericParameterReaderWriterClass>();
            _container.Register<IBLOBTransferService, BLOBTransferService>();

            //Parameter Reader Writer Class for the generic parameterization 
            Classes.IODDParserUtil.Instance.InitIODDLibrary();
            _container.Register<IGenericParameterReaderWriterClass, GenericParameterReaderWriterClass>();
            _container.Register<IServiceIoddParameters>(IoddServiceFactory.GetInstance().GetIoddServiceParameters());
            _container.Register<IServiceIoddInfo>(IoddServiceFactory.GetInstance().GetIoddServiceInfo());

            // Logger
            _container.Register<ICrossLogger>(Plugin.CrossLogger.CrossLogger.Current);

            RegisterSingleton<IGenericParametersProvider, GenericParametersProvider>();
            RegisterSingleton<ITemplateParametersProvider, TemplateParametersProvider>();
            RegisterSingleton<IParameterConfigurationSingleton, ParameterConfigurationSingleton>();
        }

        private static void RegisterSingleton<TInterface, T>() where TInterface : class where T : class, TInterface
        {
            _container.Register<TInterface, T>().AsSingleton();
        }

        public static T Resolve<T>() where T : class
        {
            return _container.Resolve<T>();
        }
    }
}
