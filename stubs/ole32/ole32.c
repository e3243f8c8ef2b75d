/*
 * Stand-in for Ole32.dll, the Windows COM runtime: only CoRegisterMessageFilter, which keeps the
 * calling thread's message filter and hands back the one registered before it.
 */
typedef struct Unknown Unknown;

/* the first three entries of every COM interface's table of methods */
struct Unknown
{
    struct
    {
        long (*QueryInterface)(Unknown *self, const void *iid, void **object);
        unsigned long (*AddRef)(Unknown *self);
        unsigned long (*Release)(Unknown *self);
    } *methods;
};

static __thread Unknown *filter;

long CoRegisterMessageFilter(Unknown *newFilter, Unknown **oldFilter)
{
    if (newFilter)
        newFilter->methods->AddRef(newFilter);
    if (oldFilter)
        *oldFilter = filter; /* the caller takes over its reference */
    else if (filter)
        filter->methods->Release(filter);
    filter = newFilter;
    return 0; /* S_OK */
}
