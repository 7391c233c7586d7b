using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Velrato.Core.Interfaces;
using Solbeno.Core.Services.Interfaces;
using InterLinq.Expressions;

namespace InterLinq.Velrato
{
    /// <summary>
    /// Runs a query on the server: the expression is rebuilt over QueryHandler's tables and run;
    /// a sequence is read into an array of its element type. The result leaves through the
    /// server's IObjectTransmissionService.
    /// </summary>
    public class ExecuteLinqQueryRequestHandler : RequestHandler<ExecuteLinqQueryRequest>
    {
        public IQueryHandler QueryHandler { get; set; }

        protected override object OnProcessRequest(ExecuteLinqQueryRequest request, IServiceLocatorService serviceLocator)
        {
            Expression expression = ExpressionConversionHelper.MakeExpression(request.Expression, QueryHandler);
            object result = Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();

            if (typeof(IQueryable).IsAssignableFrom(expression.Type))
            {
                Type elementType = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                    .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
                var elements = new ArrayList();
                foreach (var element in (IEnumerable)result)
                {
                    elements.Add(element);
                }
                result = elements.ToArray(elementType);
            }

            return serviceLocator.GetRegisteredService<IObjectTransmissionService>().PrepareObjectForTransmission(result);
        }
    }
}
