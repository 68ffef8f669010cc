using Microsoft.EntityFrameworkCore;
using portal.DTOs;

namespace portal.Extensions
{
    /// <summary>
    /// Builds paged responses with metadata.
    /// </summary>
    public static class QueryablePaginationExtensions
    {
        /// <summary>
        /// Executa uma query paginada e retorna um <see cref="PagedResponse{T}"/> com dados e metadados.
        /// </summary>
        /// <typeparam name="T">Tipo da entidade.</typeparam>
        /// <param name="query">Query base sem paginação.</param>
        /// <param name="skip">Registros a ignorar (offset).</param>
        /// <param name="take">Registros a retornar (limit).</param>
        /// <param name="totalCount">Total de registros sem paginação (calculado antes).</param>
        /// <param name="cancellationToken">Token de cancelamento.</param>
        /// <returns>Response paginado com dados e metadados.</returns>
        public static async Task<PagedResponse<T>> ToPagedResponseAsync<T>(
            this IQueryable<T> query,
            int skip,
            int take,
            int totalCount,
            CancellationToken cancellationToken = default)
        {
            // Garantir valores válidos
            if (take <= 0) take = 50;

            // A negative offset is treated as the start.
            if (skip < 0) skip = 0;

            // Executar query paginada
            var data = await query
                .Skip(skip)
                .Take(take)
                .ToListAsync(cancellationToken);

            // Calcular metadados
            var currentPage = (int)Math.Floor(skip / (double)take) + 1;
            // Partial pages count as a full page. For example, 101 records with take 50 gives 3
            // pages.
            var totalPages = (int)Math.Ceiling(totalCount / (double)take);

            return new PagedResponse<T>
            {
                Data = data,
                Meta = new PaginationMeta
                {
                    TotalCount = totalCount,
                    PageSize = take,
                    CurrentPage = currentPage,
                    TotalPages = Math.Max(totalPages, 1)
                }
            };
        }
    }
}
