using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PolicyDataObjects.Tests
{
    /// <summary>
    /// The names, explanations and messages that the editor, the provider and report tokens
    /// ("#(assembly: key)") look up: every key of each designer class is found under its manifest name.
    /// </summary>
    public class ResourceTests
    {
        [Theory]
        [InlineData(typeof(Obrotro.ICA.UXPolicies.State), "UXPoliciesDataObj.Properties.Resources")]
        [InlineData(typeof(Obrotro.ICA.GraphicsPolicies.State), "Obrotro.ICA.GraphicsPolicies.Properties.Resources")]
        [InlineData(typeof(Obrotro.ICAPolicies.State), "Obrotro.ShadowPolicyUI.Properties.Resources")]
        [InlineData(typeof(Obrotro.ICA.MultimediaPolicies.State), "MultiMediaPoliciesDataObj.Properties.Resources")]
        public void EveryDesignerKeyHasItsText(Type inAssembly, string designerClass)
        {
            var keys = inAssembly.Assembly.GetType(designerClass, true)
                .GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string)).ToList();

            Assert.NotEmpty(keys);
            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty((string)key.GetValue(null, null)), key.Name));
        }
    }
}
